/*
 * Contract for getting a log data collection and the two sequenced analysis tools, the plain one
 * and the by-category one.
 */
using LogDataAnalysisTools.LogDataStore;
using LogDataAnalysisTools.AnalysisTools;

namespace LogDataAnalysisTools
{
    public interface ILogDataAnalysis
    {
        LogDataCollection GetLogDataCollection();
        LogDataSequencedAnalysis GetLogDataSequencedAnalysis();
        LogDataSequecncedAnalysisByCategory GetLogDataSequencedAnalysisByCategory();
    }
}
