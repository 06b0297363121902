/*
 * Tracks which of four engine slots are active and keeps a count of them. Each EngineN setter
 * stores its flag and then calls AdjustCount, which recounts all four flags, so Count matches the
 * flags after every flag assignment. Count also has a public setter that overwrites the tally
 * directly, and the next flag assignment replaces that value with a fresh recount. ToString gives
 * a one-line dump of the four flags.
 */
using System.Text;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class ActiveEngines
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
        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

        /// <summary>
        /// Recounts from scratch instead of incrementing, so assigning the same value twice cannot
        /// inflate the total. For example, Engine1 and Engine3 true gives 2.
        /// </summary>
        void AdjustCount()
        {
            int activeEngines = 0; activeEngines += Engine1 ? 1 : 0;
            activeEngines += Engine2 ? 1 : 0;
            activeEngines += Engine3 ? 1 : 0;
            activeEngines += Engine4 ? 1 : 0;
            _count = activeEngines;
        }

        /// <summary>
        /// Count is left out, so the output reads like
        /// ActiveEngines:Engine1=True,Engine2=False,Engine3=False,Engine4=False.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("ActiveEngines:");
            sb.Append("Engine1=" + _engine1.ToString() + ",");
            sb.Append("Engine2=" + _engine2.ToString() + ",");
            sb.Append("Engine3=" + _engine3.ToString() + ",");
            sb.Append("Engine4=" + _engine4.ToString());

            return sb.ToString();
        }
    }
}
