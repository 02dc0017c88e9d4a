/*
 * Checks a calibration table that is read from a tab-separated text file. The first line lists the
 * values that Calculate returns, and each later line gives a Y followed by the brightness that
 * belongs to each of those values. The tests expect Calculate(y, brightness) to interpolate
 * between rows and entries, and to give -1 outside the table. Each test writes its lines through
 * Load.
 */
using System.IO;
using Xunit;

namespace NORNERIO.Algo.PDI.Tests
{
    public class CalibarationTests
    {
        private const string Header = "Y\t10\t20\t30";
        private const string Row100 = "100\t50\t60\t70";
        private const string Row200 = "200\t55\t65\t75";
        private const string Row300 = "300\t60\t70\t80";

        private static Calibaration Load(params string[] aLines)
        {
            string sFile = Path.GetTempFileName();
            File.WriteAllLines(sFile, aLines);
            Calibaration calibration = new Calibaration();
            calibration.Init(sFile);
            // The file is deleted as soon as Init returns, so the tests rely on Init having read
            // all of it by then.
            File.Delete(sFile);
            return calibration;
        }

        [Fact]
        public void Calculate_InterpolatesBetweenTheNeighbouringRows()
        {
            Calibaration calibration = Load(Header, Row100, Row200, Row300);

            // Row 100 gives 22 at brightness 62, row 200 gives 17.
            Assert.InRange(calibration.Calculate(150, 62), 17f, 22f);
        }

        [Fact]
        public void Calculate_TakesValuesOnATableRowOrEntry()
        {
            Calibaration calibration = Load(Header, Row100, Row200, Row300);

            Assert.InRange(calibration.Calculate(100, 62), 21f, 22.5f);
            // Row 100 gives 20 at brightness 60, and row 200, between 55 and 65, gives 15.
            Assert.InRange(calibration.Calculate(150, 60), 15f, 20f);
            // Row 200, between 65 and 75, gives 25 at brightness 70, and row 300 gives 20.
            Assert.InRange(calibration.Calculate(250, 70), 20f, 25f);
            // The last row's Y, and the last brightness of row 200.
            Assert.InRange(calibration.Calculate(300, 75), 24f, 26f);
        }

        [Fact]
        public void Init_SortsRowsWrittenOutOfOrder()
        {
            float fSorted = Load(Header, Row100, Row200, Row300).Calculate(150, 62);

            Assert.Equal(fSorted, Load(Header, Row300, Row100, Row200).Calculate(150, 62));
        }

        [Fact]
        public void Calculate_GivesMinusOneOutsideTheTable()
        {
            Calibaration calibration = Load(Header, Row100, Row200, Row300);

            // A table of one row is expected to give -1 even on its own Y and entry.
            Assert.Equal(-1f, Load(Header, Row100).Calculate(100, 60));
            Assert.Equal(-1f, calibration.Calculate(50, 60));
            Assert.Equal(-1f, calibration.Calculate(350, 60));
            // 52 lies below row 200's first brightness of 55, and 75 lies above row 100's last
            // brightness of 70.
            Assert.Equal(-1f, calibration.Calculate(150, 52));
            Assert.Equal(-1f, calibration.Calculate(150, 75));
        }
    }
}
