namespace Extractor
{
    /// <summary>
    /// Extends the single-stage indicator with several stages, each with its own step count.
    /// </summary>
    public interface IMultiStageProgressIndicator : IProgressIndicator
    {
        /// <summary>
        /// Use to hand a new stage, which contains the number of steps in that stage
        /// </summary>
        void InitStage(int iMaxSteps, string sStageMessage, string sInitialStepMessage);

        /// <summary>
        /// When you know before hand all the stages and the number of steps in each, 
        /// then can use this method to update the stages and steps info in one go
        /// </summary>
        void InitStages(ProgressIndicatorUtils.StageInfo[] arStages, string sInitialStepMessage);

        /// <summary>
        /// Closes the current stage and starts the next one with the given number of steps. The
        /// overloads also record how the previous stage ended and any remarks about it.
        /// </summary>
        void AdvanceStage(int iMaxSteps, string sInitialStepMessage);

        void AdvanceStage(int iMaxSteps, string sInitialStepMessage, ProgressIndicatorUtils.StageResult enmPrevResult);

        void AdvanceStage(int iMaxSteps, string sInitialStepMessage, ProgressIndicatorUtils.StageResult enmPrevResult, string sPrevRemarks);
    }
}
