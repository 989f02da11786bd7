/*
 * Defines a service that takes a log file record and returns it with refreshed points.
 */
namespace BlazeDataInterface
{   
    public interface IPointsService
    {
        LogFile GetUpdatedPoints(LogFile currentLogFile);
    }
}
