using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace FileEncrypter.Tests
{
    /// <summary>
    /// Runs the program's Main with the arguments a user types and reads what it prints and writes
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string CiphertextHex = "362bbe5038bc9132e8f0af01c5ed8aa305756358";

        private readonly string directory = Directory.CreateTempSubdirectory("FileEncrypterTests").FullName;

        /// <summary>
        /// Removes the files a test wrote
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(directory, name);
        }

        private static string Run(params string[] args)
        {
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        /// <summary>
        /// -h in any position, and no arguments at all, print the help
        /// </summary>
        [Fact]
        public void PrintsHelp()
        {
            Assert.StartsWith("FileEncrypter -- Mystery Cipher 1 -- Version 1", Run("-e", "-k", "1", "2", "3", "4", "-h"));
            Assert.StartsWith("FileEncrypter -- Mystery Cipher 1 -- Version 1", Run());
        }

        /// <summary>
        /// -e pads the file to an even length with the count of padding bytes and writes its CBC ciphertext
        /// </summary>
        [Fact]
        public void EncryptsFile()
        {
            var input = PathOf("plain.txt");
            var output = PathOf("cipher.bin");
            File.WriteAllBytes(input, Encoding.ASCII.GetBytes("Hello, world! 12345"));

            var printed = Run("-e", "-k", "100", "200", "300", "400", "-i", input, "-o", output);

            Assert.Contains("Encrypting file " + input + " with round keys 100, 200, 300, and 400 and writing the result to " + output, printed);
            Assert.Contains("Successfully written 20 bytes", printed);
            Assert.Equal(CiphertextHex, Convert.ToHexStringLower(File.ReadAllBytes(output)));
        }

        /// <summary>
        /// -d gives back the plaintext without the padding that encryption added
        /// </summary>
        [Fact]
        public void DecryptsFile()
        {
            var input = PathOf("cipher.bin");
            var output = PathOf("plain.txt");
            File.WriteAllBytes(input, Convert.FromHexString(CiphertextHex));

            var printed = Run("-d", "-k", "100", "200", "300", "400", "-i", input, "-o", output);

            Assert.Contains("Successfully written 19 bytes", printed);
            Assert.Equal(Encoding.ASCII.GetBytes("Hello, world! 12345"), File.ReadAllBytes(output));
        }

        /// <summary>
        /// Each wrong argument or file prints its message and writes no output
        /// </summary>
        [Fact]
        public void ReportsArgumentAndFileErrors()
        {
            var input = PathOf("odd.bin");
            var output = PathOf("out.bin");
            File.WriteAllBytes(input, new byte[] { 1, 2, 3 });

            Assert.Contains("No -e or -d parameter given", Run("-k", "1", "2", "3", "4", "-i", input, "-o", output));
            Assert.Contains("No -k paramater for roundkeys given", Run("-e", "-i", input, "-o", output));
            Assert.Contains("No four valid round keys", Run("-e", "-i", input, "-o", output, "-k", "1", "2", "3"));
            Assert.Contains("\"70000\" is not a valid", Run("-e", "-k", "1", "70000", "3", "4", "-i", input, "-o", output));
            Assert.Contains("No valid input file with -i defined", Run("-e", "-k", "1", "2", "3", "4", "-o", output, "-i"));
            Assert.Contains("No valid output file with -o defined", Run("-e", "-k", "1", "2", "3", "4", "-i", input, "-o"));
            Assert.Contains("Exception Could not find file", Run("-e", "-k", "1", "2", "3", "4", "-i", PathOf("missing.bin"), "-o", output));
            Assert.Contains("Exception Ciphertext must be of even length occured during execution", Run("-d", "-k", "1", "2", "3", "4", "-i", input, "-o", output));
            Assert.False(File.Exists(output));
        }
    }
}
