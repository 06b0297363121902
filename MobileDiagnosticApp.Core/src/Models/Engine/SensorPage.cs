/*
 * Describes a page by numeric identifier, with a title and two lists of optional sensors: the
 * defaults and the currently active ones. The constructor creates both lists empty, and the title
 * stays null until it is assigned.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class SensorPage
    {
        public SensorPage(int pageId)
        {
            PageId = pageId;
            ActiveSensors = new List<MobileDiagnosticApp.Core.Models.Enums.OptionalSensors>();
            DefaultActiveSensors = new List<MobileDiagnosticApp.Core.Models.Enums.OptionalSensors>();
        }

        public int PageId { get; set; }
        public string Title { get; set; }
        public List<MobileDiagnosticApp.Core.Models.Enums.OptionalSensors> DefaultActiveSensors { get; set; }
        public List<MobileDiagnosticApp.Core.Models.Enums.OptionalSensors> ActiveSensors { get; set; }
    }
}
