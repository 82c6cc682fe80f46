using System;
using System.IO;
using MysteryCipher.Ciphers;

namespace FileEncrypter
{
    /// <summary>
    /// Command line front end. It reads the flags, picks the mode, keys and files, then runs
    /// MysteryCipher1 on the whole file in memory.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Used modes
        /// </summary>
        enum Mode
        {
            None,
            Encrypt,
            Decrypt
        }

        /// <summary>
        /// The main function parses the parameters and calls encryption/decryption
        /// after showing a pretty info
        /// </summary>
        /// <param name="args">arguments of the call</param>
        static void Main(string[] args)
        {
            //1. Check if there are arguments given
            if (args.Length == 0)
            {
                // With no arguments only the help text is printed, and nothing is read or written.
                ShowHelp();
                return;
            }

            //2. Visit all arguments and search for a show help flag
            foreach (var arg in args)
            {
                // Flags are matched after trimming and lowercasing, so "-H" also counts. A -h
                // anywhere wins over every other flag.
                if (arg.ToLower().Trim().Equals("-h"))
                {
                    ShowHelp();
                    return;
                }
            }

            //3. Find out we want to encrypt or to decrypt
            Mode mode = Mode.None;
            // The first -e or -d in argument order decides the mode, and any later opposite flag
            // is ignored.
            foreach (var arg in args) //scan for encrypt or decrypt flag
            {
                if (arg.ToLower().Trim().Equals("-e"))
                {
                    mode = Mode.Encrypt;
                    break;
                }
                else if (arg.ToLower().Trim().Equals("-d"))
                {
                    mode = Mode.Decrypt;
                    break;
                }
            }
            if (mode == Mode.None)
            {
                Console.WriteLine("No -e or -d parameter given");
                return;
            }

            //4. Search for round keys
            //if a roundkey is given, we check if the values can be converted to int
            bool roundKeysGiven = false;
            // Four keys give three cipher rounds plus a final whitening key, because the cipher
            // uses its last key only for whitening.
            int[] roundKeys = new int[4];
            // If -k appears more than once, the values after the last occurrence win.
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.ToLower().Trim().Equals("-k"))
                {
                    roundKeysGiven = true;
                    // Four values must follow -k. With -k at index 0 the array needs at least five
                    // entries.
                    if (i + 4 > args.Length - 1)
                    {
                        Console.WriteLine("No four valid round keys (four little endian 16-bit unsigned integer values) given");
                        return;
                    }
                    for (var e = i + 1; e < i + 1 + 4; e++)
                    {
                        arg = args[e];
                        try
                        {
                            // ushort.Parse limits each key to 0..65535. Values outside that range
                            // and non-numbers throw, and the catch below reports them.
                            roundKeys[e - i - 1] = ushort.Parse(arg);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("\"{0}\" is not a valid little endian 16-bit unsigned integer value roundkey", arg);
                            return;
                        }
                    }
                }
            }
            //check if round keys are given
            if (!roundKeysGiven)
            {
                Console.WriteLine("No -k paramater for roundkeys given");
                return;
            }

            //5. Search for input and output file
            //if filenames are given, we check if the values are not null
            string input = null;
            string output = null;
            // The last -i and the last -o win. If either flag is the final argument there is no
            // value after it, so indexing throws and the scan stops, keeping any value set
            // earlier.
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.ToLower().Trim().Equals("-i"))
                {
                    try
                    {
                        input = args[i + 1];
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
                if (arg.ToLower().Trim().Equals("-o"))
                {
                    try
                    {
                        output = args[i + 1];
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            //check if the given files are valid in sytax
            if (input == null)
            {
                Console.WriteLine("No valid input file with -i defined");
                return;
            }
            if (output == null)
            {
                Console.WriteLine("No valid output file with -o defined");
                return;
            }

            //6. Print info what we are going to do
            var r = roundKeys[0] + ", " + roundKeys[1] + ", " + roundKeys[2] + ", " + "and " + roundKeys[3];
            Console.WriteLine("{0} file {1} with round keys {2} and writing the result to {3}", mode == Mode.Encrypt ? "Encrypting" : "Decrypting", input, r, output);

            //7. Execute and catch errors
            try
            {
                // Any exception here, such as a missing file or an odd-length ciphertext, is only
                // printed, and Main then returns normally.
                MysteryCipher1 cipher = new MysteryCipher1();
                // The whole input is held in memory. The output file is written only after the
                // full result exists, so a failure before writing leaves an existing output file
                // as it was.
                var input_bytes = File.ReadAllBytes(input);

                byte[] result;
                if (mode == Mode.Encrypt)
                {
                    result = cipher.Encrypt(input_bytes, roundKeys);
                }
                else
                {
                    result = cipher.Decrypt(input_bytes, roundKeys);
                }
                File.WriteAllBytes(output, result);
                // Encryption makes the output one or two bytes longer than the input because of
                // padding, and decryption removes those bytes.
                Console.WriteLine("Successfully written {0} bytes", result.Length);
            }
            catch (Exception e)
            {
                //An error occured
                Console.WriteLine("Exception {0} occured during execution", e.Message);
            }
        }

        /// <summary>
        /// Prints available commands
        /// </summary>
        public static void ShowHelp()
        {
            Console.WriteLine("FileEncrypter -- Mystery Cipher 1 -- Version 1");
            Console.WriteLine("(C) Alex Example, Sam Sample, 2019");
            Console.WriteLine("Command line parameters:");
            Console.WriteLine(" -e          Encrypt mode");
            Console.WriteLine(" -d          Decrypt mode");
            Console.WriteLine(" -k          Round keys (four little endian 16-bit unsigned integer values)");
            Console.WriteLine(" -i          Input file");
            Console.WriteLine(" -o          Output file");
            Console.WriteLine(" -h          Show help");
            Console.WriteLine();
            Console.WriteLine("Example encryption: FileEncrypter.exe -e -k 100 200 300 400 -i input.bin -o output.bin");
            Console.WriteLine("The call above encryps the input.bin using the roundkeys (100, 200, 300, and 400) and writes the result to output.bin");
            Console.WriteLine("Warning: Output files are overwritten");
        }
    }
}
