/*
 * Plain data shapes with no behavior: a three-way stage result, a step batch spanning start and
 * end record IDs with a display start and total record count, and a single step record.
 */
namespace Extractor
{
    public class ProgressIndicatorUtils
    {
        public enum StageResult { Pass, Warn, Fail };

        public struct StepBatch
        {
            public int StepStartRecordID;
            public int StepEndRecordID;
            public int StepStartDisplayValue;
            public int RecordCountInAllSteps;
        };

        public struct StepRecord
        {
            public int StepValue;
            public int StepStartDisplayValue;
            public int ID;
        };

        public class StageInfo
        {
            int iMaxSteps;
            string sStageMessage;
        };
    }
};
