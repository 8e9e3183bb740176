/*
 * Checks CLogger's line format and its size limit against a log file in a fresh temp folder.
 */
using System.IO;
using Logger;
using Xunit;

namespace LanritiaICM.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesCommaSeparatedLinesAndEmptiesTheFileOncePastItsSize()
        {
            var dir = Helpers.NewFolder();
            var file = Path.Combine(dir, "SLALog.log");
            var log = new CLogger();
            log.Initialize(dir, "SLALog.log", 1);
            log.LogIt(CLogger.LogSeverity.FAILURE, CLogger.LogType.PERFORMANCE, CLogger.TestType.HTTP, "slow");
            log.LogWarning(7, "down");
            log.LogError("broken", CLogger.LogType.CONNECTIVITY);
            log.Terminate();
            var lines = File.ReadAllLines(file);
            // After the first field each line holds severity, log type and message; LogIt adds the
            // test type last, and LogWarning joins code and text with a colon.
            Assert.EndsWith(",Failure,Performance,slow,HTTP", lines[0]);
            Assert.EndsWith(",Warning,7:down", lines[1]);
            Assert.EndsWith(",Error,Connectivity,broken", lines[2]);

            log.Initialize(dir, "SLALog.log", 1);
            // A line of 1,048,576 characters takes the file past the size set by 1, so the next
            // write empties it first; the three earlier lines go too, leaving only "after".
            log.LogInformation(new string('x', 1024 * 1024));
            log.LogInformation("after");
            log.Terminate();
            lines = File.ReadAllLines(file);
            Assert.Single(lines);
            Assert.EndsWith(",Information,after", lines[0]);
        }
    }
}
