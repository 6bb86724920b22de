/*
 * Round-trips the configuration documents through XML, bytes and files. Each data class writes
 * itself with ToXML. IdentifyReader picks a data or reader class from the document's type
 * attribute and returns null for a type it does not handle. A reader given a document of another
 * type throws FormatException. Further tests cover correction tables, culture-independent decimals
 * and lens text files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using CalriNo.CommonLib.Protocol;
using Xunit;

// C1: configuration documents in XML; C2: their bytes; C8: lens files.
public class ConfigurationTests
{
    [Fact]
    public void EachDocumentIsIdentifiedAndReadBack()
    {
        AdminConfigData oAdmin = new AdminConfigData();
        oAdmin.FriendlyName = "Bench";
        ControlConfigData oControl = new ControlConfigData();
        oControl.UserFile = "User7";
        LaserConfigData oLaser = new LaserConfigData();
        oLaser.LaserName = "Fiber20";
        LensConfigData oLens = new LensConfigData();
        oLens.KFactor = 1234;
        UserConfigData oUser = new UserConfigData();
        oUser.UserVar3 = "three";
        PerformanceMatrixData oPerf = new PerformanceMatrixData();
        oPerf.XOffset = -40;

        // The casts show that admin and performance documents come back as data classes, and the
        // others as reader classes.
        Assert.Equal("Bench", ((AdminConfigData)IdentifyReader.IdentifyConfigurationData(oAdmin.ToXML())).FriendlyName);
        Assert.Equal("User7", ((ControlConfigReader)IdentifyReader.IdentifyConfigurationData(oControl.ToXML())).UserFile);
        Assert.Equal("Fiber20", ((LaserConfigReader)IdentifyReader.IdentifyConfigurationData(oLaser.ToXML())).LaserName);
        Assert.Equal(1234, ((LensConfigReader)IdentifyReader.IdentifyConfigurationData(oLens.ToXML())).KFactor);
        Assert.Equal("three", ((UserConfigReader)IdentifyReader.IdentifyConfigurationData(oUser.ToXML())).UserVar3);
        Assert.Equal(-40, ((PerformanceMatrixData)IdentifyReader.IdentifyConfigurationData(oPerf.ToXML())).XOffset);
        Assert.Null(IdentifyReader.IdentifyConfigurationData("<Data type='JobData'/>"));
    }

    [Fact]
    public void CorrectionTableAndFileAreRead()
    {
        CorrTableData oTable = new CorrTableData();
        // Point i combines the i-th value of each axis list, so point 1 is (2,4,6).
        oTable.FromXML("<Data type='CorrTableData'><x-axis>1,2</x-axis><y-axis>3,4</y-axis><z-axis>5,6</z-axis></Data>");
        string strFile = Path.GetTempFileName();
        File.WriteAllText(strFile, oTable.ToXML());
        CorrTableReader oRead = (CorrTableReader)IdentifyReader.IdentifyConfigurationFile(strFile);
        File.Delete(strFile);
        Assert.Equal(2.0, ((CalriNo.CommonLib.General.Point3D)oRead[1]).X);
        Assert.Equal(6.0, ((CalriNo.CommonLib.General.Point3D)oRead[1]).Z);
        // The file was deleted above, so a missing file gives null rather than an exception.
        Assert.Null(IdentifyReader.IdentifyConfigurationFile(strFile));
    }

    [Fact]
    public void ShippedRotationTableTurnsTheFieldBy45Degrees()
    {
        // The shipped table is read from the working directory.
        CorrTableReader oTable = (CorrTableReader)IdentifyReader.IdentifyConfigurationFile("D2_012_rotated.xml");
        // The grid corner (32768, 32768), point 64 * 65 + 64, moves onto the y axis.
        CalriNo.CommonLib.General.Point3D oOffset = (CalriNo.CommonLib.General.Point3D)oTable[64 * 65 + 64];
        Assert.Equal(0, 32768 + oOffset.X, 0);
        // Turning (32768,32768) by 45 degrees gives (0, 32768 * √2 ≈ 46340.95), which rounds to
        // 46341. Precision 0 compares rounded integers.
        Assert.Equal(46341, 32768 + oOffset.Y, 0);
    }

    [Fact]
    public void DecimalsAreWrittenAndReadAlikeInEveryCulture()
    {
        CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
        // de-DE uses a comma as its decimal separator. Replace only matches if ToXML wrote "1.5"
        // with a point, so the read-back value proves both the write and the read.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            ControlConfigData oControl = new ControlConfigData();
            oControl.MotfCalGain = 1.5f;
            ControlConfigReader oControlBack = new ControlConfigReader();
            oControlBack.FromXML(oControl.ToXML().Replace("1.5", "2.5"));
            Assert.Equal(2.5f, oControlBack.MotfCalGain);

            UserConfigData oUser = new UserConfigData();
            oUser.XGain = 1.25f;
            UserConfigReader oUserBack = new UserConfigReader();
            oUserBack.FromXML(oUser.ToXML().Replace("1.25", "0.75"));
            Assert.Equal(0.75f, oUserBack.XGain);

            CorrTableData oTable = new CorrTableData();
            oTable.FromXML("<Data type='CorrTableData'><x-axis>1.5,2</x-axis><y-axis>0,0</y-axis><z-axis>0,0</z-axis></Data>");
            Assert.Equal(1.5, ((CalriNo.CommonLib.General.Point3D)oTable[0]).X);
            // Values stay separated by commas, with a point as the decimal mark.
            Assert.Contains("<x-axis>1.5,2,", oTable.ToXML());
        }
        finally
        {
            // Restored so later tests on this thread see the original culture.
            Thread.CurrentThread.CurrentCulture = oCulture;
        }
    }

    [Fact]
    public void ReaderOfTheWrongTypeRefusesTheDocument()
    {
        Assert.Throws<FormatException>(() => new ControlConfigReader().FromXML(new LensConfigData().ToXML()));
        Assert.Throws<FormatException>(() => new CorrTableReader().FromXML(new LensConfigData().ToXML()));
    }

    [Fact]
    public void AdminSettingsSurviveASaveAndReload()
    {
        AdminConfigData oAdmin = new AdminConfigData();
        oAdmin.DPort = 13000;
        oAdmin.BPort = 11500;
        oAdmin.Address = "127.0.0.1";
        AdminConfigData oBack = new AdminConfigData();
        oBack.FromXML(oAdmin.ToXML());
        Assert.Equal(13000, oBack.DPort);
        Assert.Equal(11500, oBack.BPort);
        Assert.Equal("127.0.0.1", oBack.Address);
    }

    [Fact]
    public void ControlDataNamesEveryFileTheSessionUses()
    {
        ControlConfigData oControl = new ControlConfigData();
        oControl.PerformanceFile = "Perf9";
        ControlConfigReader oBack = new ControlConfigReader();
        oBack.FromXML(oControl.ToXML());
        Assert.Equal("Perf9", oBack.PerformanceFile);
        // The second correction file name reads back as "LECCorr2" even though the test never set
        // it.
        Assert.Equal("LECCorr2", oBack.CorrFile2);
    }

    [Fact]
    public void ConfigurationBytesRoundTrip()
    {
        ControlConfigData oControl = new ControlConfigData();
        oControl.LensFile = "LensB";
        // Each byte constructor reads what ToBytes wrote.
        Assert.Equal("LensB", new ControlConfigData(oControl.ToBytes()).LensFile);

        LensConfigData oLens = new LensConfigData();
        oLens.Table2Rotation = 12.5f;
        oLens.ZMode = 3;
        LensConfigData oLensBack = new LensConfigData(oLens.ToBytes());
        Assert.Equal(12.5f, oLensBack.Table2Rotation);
        Assert.Equal(3, oLensBack.ZMode);

        UserConfigData oUser = new UserConfigData();
        oUser.UserVar6 = "six";
        Assert.Equal("six", new UserConfigData(oUser.ToBytes()).UserVar6);
    }

    [Fact]
    public void LaserBytesKeepTheFloatFields()
    {
        LaserConfigData oLaser = new LaserConfigData();
        oLaser.TickleFrequency = 2.5f;
        oLaser.TickleFrequency2 = 7.25f;
        oLaser.MaxWatts = 20.5f;
        oLaser.LaserName = "Fiber20";
        LaserConfigData oBack = new LaserConfigData(oLaser.ToBytes());
        Assert.Equal(2.5f, oBack.TickleFrequency);
        Assert.Equal(7.25f, oBack.TickleFrequency2);
        Assert.Equal(20.5f, oBack.MaxWatts);
        Assert.Equal("Fiber20", oBack.LaserName);
    }

    [Fact]
    public void LensFilesAreWrittenFoundAndRead()
    {
        // A unique folder per run keeps lens searches free of other files.
        string strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(strDir);
        LensConfigData oLens = new LensConfigData();
        oLens.LensName = "F160";
        oLens.ToFile(Path.Combine(strDir, "f160.txt"));
        // The lens name inside the file is matched, and the file name is returned.
        Assert.Equal("f160.txt", LensConfigData.FindLensFile("F160", strDir, ""));
        // With "f160" as the third argument, the result is that value rather than the file name.
        Assert.Equal("f160", LensConfigData.FindLensFile("F160", strDir, "f160"));
        Assert.Equal("", LensConfigData.FindLensFile("F254", strDir, ""));
        // An unknown lens or a null folder gives an empty string.
        Assert.Equal("", LensConfigData.FindLensFile("F160", null, ""));
        // ToFile does not create missing folders.
        Assert.Throws<DirectoryNotFoundException>(() => oLens.ToFile(Path.Combine(strDir, "missing", "f160.txt")));

        // Hand-written key=value lines: calfactor feeds KFactor and 3D feeds ZMode.
        File.WriteAllLines(Path.Combine(strDir, "hand.txt"), new string[] { "name=F254", "calfactor=812", "focallength=254", "3D=1" });
        LensConfigData oRead = new LensConfigData();
        oRead.FromFile(Path.Combine(strDir, "hand.txt"));
        Assert.Equal("F254", oRead.LensName);
        Assert.Equal(812, oRead.KFactor);
        Assert.Equal(254, oRead.FocalLength);
        Assert.Equal(1, oRead.ZMode);
        Directory.Delete(strDir, true);
    }
}
