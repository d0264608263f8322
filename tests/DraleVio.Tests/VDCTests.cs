/*
 * Tests level filtering in the VDC logger through a list-backed target, and three VDCUtilities
 * helpers: the free-space check, the folder-permission check and positional lookup in a delimited
 * string.
 */
using System.Collections.Generic;
using System.IO;
using DraleVio;
using Xunit;

public class VDCTests
{
    /// <summary>
    /// Collects every message the logger passes on, so the test can count what got through the
    /// filter.
    /// </summary>
    class ListTarget : IVDCLoggerTarget
    {
        public List<VDCLogMessage> Lines = new List<VDCLogMessage>();
        public void Write(VDCLogMessage message) { Lines.Add(message); }
    }

    class TestLogger : VDCLogger
    {
        public TestLogger(LogLevel min, IVDCLoggerTarget target) : base("test", min, target) { }
    }

    [Fact]
    public void LoggerDropsMessagesBelowItsMinimumLevel()
    {
        var target = new ListTarget();
        var logger = new TestLogger(LogLevel.Warning, target);
        // Debug is below the Warning minimum and is dropped. Error is above it and is formatted
        // with its argument, giving "shown 2".
        logger.Log(LogLevel.Debug, "hidden {0}", new object[] { 1 });
        logger.Log(LogLevel.Error, "shown {0}", new object[] { 2 });
        Assert.Single(target.Lines);
        Assert.Contains("shown 2", target.Lines[0].ToString());
    }

    [Fact]
    public void BackupLargerThanFreeSpaceIsRefused()
    {
        string dir = Path.GetTempPath();
        Assert.Equal(SpaceCheckResult.SpaceAvailable, VDCUtilities.IsBackupSizeAllowed(dir, 1));
        // One byte fits in any temp folder and long.MaxValue bytes never can, so both results are
        // known without measuring the disk.
        Assert.Equal(SpaceCheckResult.NoSpaceAvailable, VDCUtilities.IsBackupSizeAllowed(dir, long.MaxValue));
        Assert.Equal(ErrorCodes.InvalidPath, VDCUtilities.CheckFolderPermission(Path.Combine(dir, "no-such-dir-vdc")));
    }

    [Fact]
    public void EachFieldOfADelimitedStringIsFoundByItsPosition()
    {
        // Positions count from 1: in "a::b::c" split on "::", field 1 is "a" and field 3 is "c".
        Assert.Equal("a", VDCUtilities.GetSubStringByDelimiter("a::b::c", "::", 1));
        Assert.Equal("b", VDCUtilities.GetSubStringByDelimiter("a::b::c", "::", 2));
        Assert.Equal("c", VDCUtilities.GetSubStringByDelimiter("a::b::c", "::", 3));
    }
}
