/*
 * Records which of four engine slots have changed. Each EngineN setter stores its flag and
 * recounts all four through AdjustCount, and Changed reports whether at least one flag is set. The
 * count is private and only the flag setters move it, so it always matches the flags. ToString
 * lists the four flags on one line.
 */
using System.Text;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class ChangedEngines
    {
        bool _engine1;
        bool _engine2;
        bool _engine3;
        bool _engine4;
        int _count;
        public bool Engine1
        {
            get
            {
                return _engine1;
            }
            set
            {
                _engine1 = value;
                AdjustCount();
            }
        }
        public bool Engine2
        {
            get
            {
                return _engine2;
            }
            set
            {
                _engine2 = value;
                AdjustCount();
            }
        }
        public bool Engine3
        {
            get
            {
                return _engine3;
            }
            set
            {
                _engine3 = value;
                AdjustCount();
            }
        }
        public bool Engine4
        {
            get
            {
                return _engine4;
            }
            set
            {
                _engine4 = value;
                AdjustCount();
            }
        }

        /// <summary>
        /// True once any single flag is true, and false again when every flag is cleared.
        /// </summary>
        public bool Changed => _count > 0;

        /// <summary>
        /// A full recount keeps repeated or redundant assignments from drifting the total, which
        /// stays between 0 and 4.
        /// </summary>
        void AdjustCount()
        {
            int enginesChanged = 0; enginesChanged += Engine1 ? 1 : 0;
            enginesChanged += Engine2 ? 1 : 0;
            enginesChanged += Engine3 ? 1 : 0;
            enginesChanged += Engine4 ? 1 : 0;
            _count = enginesChanged;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("ChangedEngines:");
            sb.Append("Engine1=" + _engine1.ToString() + ",");
            sb.Append("Engine2=" + _engine2.ToString() + ",");
            sb.Append("Engine3=" + _engine3.ToString() + ",");
            sb.Append("Engine4=" + _engine4.ToString());

            return sb.ToString();
        }
    }
}
