/*
 * Post-processor that does nothing, for profiles that need no follow-up after import.
 */
using Trace.Integration.Import.BaseClasses;

namespace Trace.Integration.Import.ImportPostProcessorDerivations
{
    public class ImportPostProcessorDefault : ImportPostProcessor
    {
        internal override void DoPostProcessing() { }
    }
}
