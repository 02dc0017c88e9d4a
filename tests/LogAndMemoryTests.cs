/*
 * Exercises three PDIAlgTool helpers. WriteLog appends to a per-day file under Log_PWAlg, either
 * bare or behind a time and "--". LogTimeMessage writes the elapsed seconds through Trace and
 * moves the start on. ClearMemory only has to return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using HalconDotNet;
using Xunit;

namespace NORNERIO.Algo.PDI.Tests
{
    public class LogAndMemoryTests
    {
        [Fact]
        public void WriteLog_AppendsOneLinePerCallToTheDaysFile()
        {
            string sFile = string.Format(@"{0}\Log_PWAlg\Log_PWAlg_{1}.text", Environment.CurrentDirectory,
                DateTime.Now.ToShortDateString().Replace("/", "_"));
            // A fresh dashless GUID marks this run, so lines left earlier in the same day's file
            // cannot match.
            string sTag = Guid.NewGuid().ToString("N");

            PDIAlgTool.WriteLog("plain " + sTag, false);
            PDIAlgTool.WriteLog("timed " + sTag);

            string[] aLines = File.ReadAllLines(sFile);
            Assert.Equal("plain " + sTag, aLines[aLines.Length - 2]);
            Assert.Equal(DateTime.Parse(aLines[aLines.Length - 1].Split("--")[0]).Date, DateTime.Today);
            Assert.EndsWith("--timed " + sTag, aLines[aLines.Length - 1]);
        }

        [Fact]
        public void LogTimeMessage_WritesTheSecondsSinceStartAndRestarts()
        {
            StringWriter writer = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            HTuple tStart, tEnd = new HTuple();
            // tStart is passed by ref and is expected to change, so its starting value is saved
            // first.
            HOperatorSet.CountSeconds(out tStart);
            double dStart = tStart.D;
            // Sleeping 60 ms keeps the logged gap above the 0.05 s lower bound checked below.
            Thread.Sleep(60);

            PDIAlgTool.LogTimeMessage(3, 4, "Section", ref tStart, ref tEnd);

            Trace.Listeners.Remove(listener);
            listener.Flush();
            double dLogged = double.Parse(writer.ToString().Trim().Substring("-------3-4:Section ".Length));
            Assert.StartsWith("-------3-4:Section ", writer.ToString());
            Assert.InRange(dLogged, 0.05, 5);
            Assert.Equal(tEnd.D - dStart, dLogged, 6);
            // The start moves on to at least the end time, so a following section would be timed
            // from this point.
            Assert.True(tStart.D >= tEnd.D);
        }

        [Fact]
        public void ClearMemory_ReturnsThroughTheWorkingSetCall()
        {
            PDIAlgTool.ClearMemory();
        }
    }
}
