/*
 * Checks platform-independent helpers: the static Logger fan-out to writers, file type and
 * aspect-size utilities, date and collection extensions, and how the segmented control builds its
 * items. The tests call these pieces directly without showing any UI, except the segmented
 * control, which is only queried through GetItems. Writers added to Logger stay registered beyond
 * this test, so its checks filter the lines by logger name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraraTor.Logging;
using BraraTor.UI.Controls;
using BraraTor.UI.Utils;
using Xamarin.Forms;
using Xunit;

namespace BraraTor.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Records each log call as name|level|message|exception message. The last field is empty
        /// when no exception is passed.
        /// </summary>
        class ListWriter : ILogWriter
        {
            public readonly List<string> Lines = new List<string>();
            public void Log(string loggerName, Logger.LogLevel level, string message, Exception ex)
            {
                Lines.Add(loggerName + "|" + level + "|" + message + "|" + ex?.Message);
            }
        }

        [Fact]
        public void LoggerHandsEachMessageToEveryWriterWithItsLevel()
        {
            var first = new ListWriter();
            var second = new ListWriter();
            // Both writers are added before logging, so both must receive all four calls in order.
            Logger.AddLogWriter(first);
            Logger.AddLogWriter(second);

            var log = Logger.GetInstance("CoreTests");
            log.error("e", new Exception("x"));
            log.warn("w");
            log.info("i");
            log.debug("d");

            var expected = new[] { "CoreTests|Error|e|x", "CoreTests|Warn|w|", "CoreTests|Info|i|", "CoreTests|Debug|d|" };
            // The filter skips lines from other loggers that may also reach these static writers.
            Assert.Equal(expected, first.Lines.Where(l => l.StartsWith("CoreTests")));
            Assert.Equal(expected, second.Lines.Where(l => l.StartsWith("CoreTests")));
        }

        [Fact]
        public void FileUtilsSupportsDocumentsImagesAndAudioOnly()
        {
            // The extension check ignores case and directories; "README" has no extension and is
            // rejected.
            Assert.True(FileUtils.isFileTypeSupported("/tmp/Report.PDF"));
            Assert.True(FileUtils.isFileTypeSupported("photo.jpeg"));
            Assert.True(FileUtils.isFileTypeSupported("notes.docx"));
            Assert.False(FileUtils.isFileTypeSupported("setup.exe"));
            Assert.False(FileUtils.isFileTypeSupported("README"));
            Assert.Equal(100, FileUtils.MAX_FILE_NAME_SIZE);
        }

        [Fact]
        public void AspectFitSizeKeepsTheAspectInsideTheTarget()
        {
            // The result keeps the source aspect within the target. 400 by 200 into 100 by 100
            // halves to 100 by 50, and 20 by 10 is scaled up to 300 by 150.
            Assert.Equal(new Size(100, 50), new Size(400, 200).GetAspectFitSize(new Size(100, 100)));
            Assert.Equal(new Size(50, 100), new Size(200, 400).GetAspectFitSize(new Size(100, 100)));
            Assert.Equal(new Size(300, 150), new Size(20, 10).GetAspectFitSize(new Size(300, 300)));
        }

        [Fact]
        public void IsMinDateIsTrueOnlyForTheUnsetDate()
        {
            Assert.True(DateTime.MinValue.IsMinDate());
            // Any time on DateTime.MinValue's day still counts as the unset date.
            Assert.True(DateTime.MinValue.AddHours(3).IsMinDate());
            Assert.False(new DateTime(2026, 12, 10).IsMinDate());
        }

        [Fact]
        public void RemoveAllEmptiesListsClearsArraysAndLeavesNull()
        {
            var list = new List<string> { "a", "b" };
            // A list is emptied, an array keeps its length with every slot set to null, and a null
            // receiver causes no exception.
            list.RemoveAll();
            Assert.Empty(list);

            var array = new[] { "a", "b" };
            array.RemoveAll();
            Assert.Equal(new string[] { null, null }, array);

            List<string> none = null;
            none.RemoveAll();
            Assert.Null(none);
        }

        [Fact]
        public void SegmentedControlMakesOneItemPerItemsSourceEntry()
        {
            // The null entry is skipped, and 7 is shown via its text but keeps its original value.
            var control = new MiracleSegmentedControl { ItemsSource = new object[] { "Day", null, 7 } };
            // The one pre-existing item must not survive, so GetItems replaces the list's
            // contents.
            var items = new List<MiracleSegmentedControl.SegmentItem> { new MiracleSegmentedControl.SegmentItem() };
            control.GetItems(items);

            Assert.Equal(new[] { "Day", "7" }, items.Select(i => i.Display));
            Assert.Equal(new object[] { "Day", 7 }, items.Select(i => i.Value));
            // Indexes count only the kept entries, so they are 0 and 1, not 0 and 2.
            Assert.Equal(new[] { 0, 1 }, items.Select(i => i.Index));
        }
    }
}
