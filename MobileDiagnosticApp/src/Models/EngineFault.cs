using GenericDataAccess.Faults;
using MobileDiagnosticApp.Core.Models;

namespace MobileDiagnosticApp.Models
{
    /// <summary>
    /// One stored fault in the maintenance fault list, with the user's selection.
    /// </summary>
    public class EngineFault : BaseViewModel
    {
        private bool _isSelected;

        public IStoredFault Fault { get; set; }

        /// <summary>
        /// Identifies the fault when an earlier selection is restored.
        /// </summary>
        public string Key { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string HeaderText => Fault?.FaultKey;

        public string SubText => Fault?.ShortText;
    }
}
