/*
 * Carries the render engine to chart render event handlers and inherits Cancel from
 * CancelEventArgs; only code in this assembly can construct it.
 */
using System.ComponentModel;
using C1.Util;

namespace C1.Chart
{
    public class BaseRenderEventArgs : CancelEventArgs
    {
        IRenderEngine _engine;

        internal BaseRenderEventArgs(IRenderEngine engine)
        {
            _engine = engine;
        }

        public IRenderEngine Engine
        {
            get { return _engine; }
        }
    }
}
