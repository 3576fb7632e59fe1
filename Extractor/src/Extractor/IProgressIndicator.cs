/*
 * Defines progress reporting: start a stage with a step count, advance steps with messages, then
 * shut down.
 */
namespace Extractor
{
    public interface IProgressIndicator
    {
        void InitStage(int iMaxSteps, string sInitialStepMessage);

        void AdvanceStep(string sNewStepMessage);

        void AdvanceStep(string sNewStepMessage, int iStepProgressVal);
        
        void ShutDown();
    }        
}
