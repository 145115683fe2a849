/*
 * Checks GantryManager.LoadLaserFile, which reads the numbered rows after a Body line of a laser
 * interferometer CSV. It returns 0 on success, 1 when it cut the table short, and -1 when it
 * refuses the file. Each refusal case breaks exactly one rule: file version, consecutive
 * numbering, even spacing, numeric positions or having a spacing at all.
 */
using Gantry.Model;
using System.Linq;
using Xunit;

namespace Gantry.Tests
{
    public class LaserFileTests
    {
        /// <summary>
        /// Builds a file with a comment line, header lines, the FILE VERSION line and the Body
        /// line, followed by the rows.
        /// </summary>
        private static string File(string version, string body) =>
            "# laser interferometer\nHeader\nMachine,1\nFILE VERSION," + version + "\nBody\n" + body;

        /// <summary>
        /// Makes rows numbered from 1 with positions 10.5 apart and distances i % 7 - 3, so every
        /// row passes the checks; row 3, for example, has position 21.0 and distance 0.
        /// </summary>
        private static string Rows(int count) =>
            string.Concat(Enumerable.Range(1, count).Select(i => $"{i},{(i - 1) * 10.5m},{i % 7 - 3}\n"));

        [Fact]
        public void LoadLaserFile_ReadsTheRowsAfterBody()
        {
            using (var bed = new TestBed())
            {
                // CRLF line ends, a blank line and a '#' line among the rows are skipped, leaving
                // three rows.
                string path = bed.Write("good.csv", File("1.0.0", "1,0,5\r\n2,12.5,-3\r\n\r\n# note\n3,25,0\n"));

                Assert.Equal(0, GantryManager.Instance.LoadLaserFile(path, out var items));

                Assert.Equal(new[] { 1, 2, 3 }, items.Select(x => x.No));
                Assert.Equal(new[] { 0m, 12.5m, 25m }, items.Select(x => x.Position));
                Assert.Equal(new[] { 5, -3, 0 }, items.Select(x => x.Dist));
            }
        }

        [Fact]
        public void LoadLaserFile_CutsTheTableAt250Rows()
        {
            using (var bed = new TestBed())
            {
                Assert.Equal(0, GantryManager.Instance.LoadLaserFile(bed.Write("250.csv", File("1.0.0", Rows(250))), out var full));
                Assert.Equal(250, full.Count);

                // One row over the limit still loads rows 1 to 250, but returns 1 instead of 0.
                Assert.Equal(1, GantryManager.Instance.LoadLaserFile(bed.Write("251.csv", File("1.0.0", Rows(251))), out var cut));
                Assert.Equal(250, cut.Count);
                Assert.Equal(250, cut.Last().No);
            }
        }

        [Theory]
        [InlineData("2.0.0", "1,0,5\n2,10,6\n")]          // another file version
        [InlineData("1.0.0", "1,0,5\n2,10,6\n4,20,7\n")]  // numbering that skips
        [InlineData("1.0.0", "1,0,5\n2,10,6\n3,25,7\n")]  // uneven spacing
        [InlineData("1.0.0", "1,0,5\n2,x,6\n")]           // a position that is no number
        [InlineData("1.0.0", "1,0,5\n")]                  // a single row gives no spacing
        public void LoadLaserFile_RefusesABrokenFile(string version, string body)
        {
            using (var bed = new TestBed())
            {
                Assert.Equal(-1, GantryManager.Instance.LoadLaserFile(bed.Write("broken.csv", File(version, body)), out _));
            }
        }

        [Fact]
        public void LoadLaserFile_RefusesAFileWithoutBody()
        {
            using (var bed = new TestBed())
            {
                string path = bed.Write("nobody.csv", "Header\nFILE VERSION,1.0.0\n1,0,5\n2,10,6\n");

                // Without a Body line no row is read, and items comes back empty rather than null.
                Assert.Equal(-1, GantryManager.Instance.LoadLaserFile(path, out var items));
                Assert.Empty(items);
            }
        }
    }
}
