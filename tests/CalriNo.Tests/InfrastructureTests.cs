/*
 * Covers the shared infrastructure: Logging filters messages by level and writes hex dumps;
 * SharedArrayList keeps one item per id and counts its sharers; BaseThread is run through a
 * subclass that counts each call to its overrides. The remaining tests check byte-array
 * extensions, registry writing with install-folder paths, a whitespace-blanking stream and
 * XmlHelper output.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Protocol;
using CalriNo.CommonLib.Threading;
using Microsoft.Win32;
using Xunit;

// C9: logging, shared lists, threads, extensions, registry, paths, streams and XML helpers.
public class InfrastructureTests
{
    [Fact]
    public void LoggingWritesOnlyUpToItsLevel()
    {
        Logging oLog = Logging.Instance;
        string strOldFile = oLog.LogFile;
        int iOldLevel = oLog.LoggingLevel;
        string strFile = Path.GetTempFileName();
        try
        {
            // Dispose comes before changing LogFile and again before reading, so the text is in
            // the file when it is read.
            oLog.Dispose();
            oLog.LogFile = strFile;
            oLog.LoggingLevel = Logging.Levels.InfoLevel;
            oLog.Log(Logging.ErrorLevels.Error, "error {0}", 7);
            // Above InfoLevel, so it is not written; error and level-2 messages are.
            oLog.Log(Logging.Levels.BroadcastLevel, "too verbose");
            oLog.Log(2, "words {0} {1} {2} {3}", 1u, 2u, 3u, 4u);
            oLog.LogBytes(0, new byte[] { 0xAB, 0x01 }, 0, 2);
            oLog.Dispose();
            string strText = File.ReadAllText(strFile);
            Assert.Contains("error 7", strText);
            Assert.DoesNotContain("too verbose", strText);
            Assert.Contains("words 1 2 3 4", strText);
            // LogBytes writes lowercase hex, separated by spaces.
            Assert.Contains("ab 01", strText);
        }
        finally
        {
            // Logging.Instance is shared, so its file and level are put back.
            oLog.LogFile = strOldFile;
            oLog.LoggingLevel = iOldLevel;
            File.Delete(strFile);
        }
    }

    [Fact]
    public void SharedListCountsItsSharers()
    {
        SharedArrayList oList = new SharedArrayList();
        int iId = SharedArrayList.CalcId("group11000");
        // With nothing stored under the id there is nothing to share, which gives -1.
        Assert.Equal(-1, oList.Add(iId));
        Assert.Equal(0, oList.Add("receiver", iId));
        Assert.Equal(0, oList.Add(iId));
        // The second Add for the id returned the existing index and raised its count to 2.
        Assert.Equal(2u, oList.ShareCountAt(0));
        oList.RemoveAt(0);
        // RemoveAt dropped one sharer only, so the item stays.
        Assert.Equal("receiver", oList[oList.IndexOf(iId)]);
        oList.Remove(iId);
        Assert.Equal(-1, oList.IndexOf(iId));
        Assert.Empty(oList);
    }

    /// <summary>
    /// ChildTerminateWait is set to 10. ExecuteWorkThread returns false on its StopAfter-th call,
    /// which ends the worker's loop.
    /// </summary>
    class CountingThread : BaseThread
    {
        public int Work, Interrupts, Terminations;
        public bool FailInit, ThrowInit;
        public int StopAfter = int.MaxValue;
        public CountingThread() { ChildTerminateWait = 10; }
        protected override bool InitializeWorkThread()
        {
            if (ThrowInit)
                throw new InvalidOperationException("no channel");
            return !FailInit;
        }
        protected override bool ExecuteWorkThread() { return ++Work < StopAfter; }
        protected override void InterruptWorkThread(bool pbAbort) { Interrupts++; }
        protected override bool TerminateWorkThread() { Terminations++; return true; }
    }

    /// <summary>
    /// Runs the call on its own thread and waits up to 5 s, so a hang fails the assertion instead
    /// of blocking the run.
    /// </summary>
    static bool EndsInTime(ThreadStart poCall)
    {
        Thread oCaller = new Thread(poCall);
        oCaller.Start();
        return oCaller.Join(5000);
    }

    [Fact]
    public void ThreadStartsWorksAndStops()
    {
        CountingThread oThread = new CountingThread();
        Assert.True(oThread.StartThread());
        Thread.Sleep(200);
        Assert.True(oThread.Work > 1);
        oThread.InterruptThread();
        Assert.True(oThread.StopThread());
        // The worker clears IsThreadRunning just after it releases StopThread.
        for (int i = 0; i < 100 && oThread.IsThreadRunning; i++)
            Thread.Sleep(10);
        Assert.False(oThread.IsThreadRunning);
        // One interrupt comes from InterruptThread and one from stopping.
        Assert.Equal(2, oThread.Interrupts);
        Assert.Equal(1, oThread.Terminations);
    }

    [Fact]
    public void ThreadThatFailsOrEndsItsWork()
    {
        CountingThread oFailing = new CountingThread();
        oFailing.FailInit = true;
        Assert.False(oFailing.StartThread());
        // A false initialization makes StartThread return false before any work.
        Assert.Equal(0, oFailing.Work);
        CountingThread oThrowing = new CountingThread();
        oThrowing.ThrowInit = true;
        bool bStarted = true;
        Assert.True(EndsInTime(() => bStarted = oThrowing.StartThread()));
        // An exception in initialization makes StartThread return false instead of throwing or
        // hanging.
        Assert.False(bStarted);

        CountingThread oEnding = new CountingThread();
        oEnding.StopAfter = 3;
        Assert.True(oEnding.StartThread());
        for (int i = 0; i < 100 && oEnding.IsThreadRunning; i++)
            Thread.Sleep(10);
        Assert.False(oEnding.IsThreadRunning);
        // ++Work < 3 first fails on the third call.
        Assert.Equal(3, oEnding.Work);
        Assert.Equal(1, oEnding.Terminations);
        // Stopping a worker that has already ended returns at once.
        Assert.True(EndsInTime(() => oEnding.StopThread()));
    }

    [Fact]
    public void ByteArrayExtensions()
    {
        byte[] abData = Encoding.ASCII.GetBytes("LECs\0\0xy");
        Assert.True(abData.CompareTo(Encoding.ASCII.GetBytes("LECs"), 4));
        Assert.False(abData.CompareTo(Encoding.ASCII.GetBytes("LECt"), 4));
        Assert.False(ArrayEx.CompareTo(new byte[] { 1, 2 }, new byte[] { 1, 2, 3 }));
        // The block from index 6 of the first array matches the block from index 1 of the second.
        Assert.True(ArrayEx.CompareTo(abData, 6, new byte[] { 0, (byte)'x', (byte)'y' }, 1, 0));
        // The length is counted up to the first zero: 4 bytes.
        Assert.Equal(4, abData.ValueLength(0, 8, Encoding.ASCII));
        Assert.Equal(4, Encoding.Unicode.GetBytes("ab\0c").ValueLength(0, 8));
        // In Unicode, bytes 1 and 2 form one character before the zero byte.
        Assert.Equal(2, new byte[] { 1, 2, 0 }.ValueLength(0, 3, Encoding.Unicode));
        Assert.Equal("xy", abData.ValueString(6, 2));
        // The first 2 bytes ("LE") are copied into a 4-byte array, and the rest stay zero.
        Assert.Equal(new byte[] { 76, 69, 0, 0 }, ArrayEx.Resize(abData, 4, 2));
        Assert.Equal(16, ArrayEx.Create(16).Length);
        Assert.Null(ArrayEx.Create(0));
    }

    [Fact]
    public void CurrentAddressIsOneOfTheList()
    {
        Assert.Contains(IPAddressEx.CurrentAddress, IPAddressEx.CurrentAddressList);
    }

    [Fact]
    public void RegistryWriterStoresValuesAndPathsFollowTheInstallFolder()
    {
        TestRegistry.Use();
        RegistryKeyWriter oWriter = new RegistryKeyWriter();
        oWriter.SetStringValue(Registry.LocalMachine.CreateSubKey("SOFTWARE"), @"Seltanor Technologies\WinLaseServer\Install", "InstallFolder", "Bench");
        oWriter.SetDWORDValue(Registry.LocalMachine.CreateSubKey("SOFTWARE"), @"LecTests", "Count", 5);
        oWriter.SetBinaryValue(Registry.LocalMachine.CreateSubKey("SOFTWARE"), @"LecTests", "Blob", new byte[] { 1, 2 });
        RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LecTests");
        Assert.Equal(5, oKey.GetValue("Count"));
        Assert.Equal(new byte[] { 1, 2 }, oKey.GetValue("Blob"));

        // The permanent storage path is the InstallFolder value, and the jobs and config paths lie
        // under "\Bench\LEC". USB paths do not depend on it.
        Assert.Equal("Bench", CommonSvrUtil.PermFlashStoragePath);
        Assert.Equal(Path.Combine(@"\Bench\LEC", "Jobs"), CommonSvrUtil.FullFlashJobsPath);
        Assert.Equal(Path.Combine(@"\Bench\LEC", "Config"), CommonSvrUtil.FullConfigPath);
        Assert.Equal(Path.Combine(@"\USBFlash\LEC", "Jobs"), CommonSvrUtil.FullUSBJobsPath);
    }

    [Fact]
    public void WhitespaceIsBlankedOnlyInTheBytesRead()
    {
        ReadIgnoreWhiteSpaced oStream = new ReadIgnoreWhiteSpaced(new MemoryStream(Encoding.ASCII.GetBytes("a\tb\r\n")));
        byte[] abBuffer = Encoding.ASCII.GetBytes("\n\n-----\n");
        // The stream holds only 5 bytes, so 5 of the 6 requested are read into indexes 2 to 6.
        Assert.Equal(5, oStream.Read(abBuffer, 2, 6));
        // The tab, CR and LF become spaces, while the bytes outside the read span keep their
        // newlines.
        Assert.Equal("\n\na b  \n", Encoding.ASCII.GetString(abBuffer));
    }

    [Fact]
    public void XmlHelperWritesDocumentsAndFragments()
    {
        EventData oEvent = new EventData();
        oEvent.PayloadLow = 3;
        Assert.Equal("\t\t", XmlHelper.Indent(2));
        Assert.Contains("<Data type=\"EventData\"", XmlHelper.ToXML(oEvent));
        // The two-argument overload matches passing false as the third argument.
        Assert.Equal(XmlHelper.ToXML(oEvent, 1, false), XmlHelper.ToXML(oEvent, 1));
        string strFragment = XmlHelper.ToXML(oEvent, 0, true);
        // true writes the fields as a fragment, without the Data element.
        Assert.DoesNotContain("<Data", strFragment);
        Assert.Contains("<PayloadLow>3</PayloadLow>", strFragment);
        Assert.Equal("", XmlHelper.ToXML(null, 0, true));
    }
}
