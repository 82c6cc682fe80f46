using System;

namespace MysteryCipher.Ciphers
{
    /// <summary>
    /// 16-Bit blockcipher, the amount of rounds is given by the roundkeys
    /// </summary>
    public class MysteryCipher1
    {
        /// <summary>
        /// Tables for S-Box 4
        /// </summary>
        public static readonly int[] SBox4 = { 10, 5, 15, 8, 11, 0, 3, 7, 1, 13, 9, 12, 6, 14, 2, 4 };
        /// <summary>
        /// SBox4r is the inverse of SBox4 (SBox4[1] is 5 and SBox4r[5] is 1). Both must change
        /// together, or decryption no longer undoes encryption.
        /// </summary>
        public static readonly int[] SBox4r = { 5, 8, 14, 6, 15, 1, 12, 7, 3, 10, 0, 4, 11, 9, 13, 2 };

        /// <summary>
        /// Encrypts a plaintext
        /// </summary>
        /// <param name="plaintext">bits of plaintext, only 16bits are used</param>
        /// <param name="roundkeys">array of roundkeys to use, the length of this array also determines the amount of rounds</param>
        /// <returns>encrypted ciphertext bits</returns>
        public int Encrypt(int plaintext, int[] roundkeys)
        {
            // With n keys there are n-1 rounds, and the last key is only XORed at the end, so four
            // keys give three rounds. One key means whitening only. An empty array throws
            // IndexOutOfRangeException at the whitening index.
            if (plaintext > 0xffff) throw new Exception("Given plaintext is > 0xff. Blocksize is 16bit only");
            var state = plaintext & 0xffff;
            // The final round, where i is Length-2, skips the bit permutation.
            for (var i = 0; i < roundkeys.Length - 1; i++)
                state = EncryptSingleRound(state, roundkeys[i], // Last round?
                    i == roundkeys.Length - 2);
            state ^= (roundkeys[roundkeys.Length - 1] & 0xffff); // whitening

            return state;
        }

        /// <summary>
        /// Decrypts a ciphertext
        /// </summary>
        /// <param name="ciphertext">bits of ciphertext, only 16bits are used</param>
        /// <param name="roundkeys">array of roundkeys to use, the length of this array also determines the amount of rounds</param>
        /// <returns>decrypted plaintext bits</returns>
        public int Decrypt(int ciphertext, int[] roundkeys)
        {
            if (ciphertext > 0xffff) throw new Exception("Given ciphertext is > 0xff. Blocksize is 16bit only");
            var state = ciphertext & 0xffff;

            // These steps run in exact reverse of Encrypt: whitening first, then keys from
            // Length-2 down to 0. The first round undone here is Encrypt's last one, so it gets
            // lastRound true and skips the inverse permutation.
            state ^= (roundkeys[roundkeys.Length - 1] & 0xffff); // whitening
            for (var i = roundkeys.Length - 2; i >= 0; i--)
                state = DecryptSingleRound(state, roundkeys[i], // Last round?
                    i == roundkeys.Length - 2);

            return state;
        }

        /// <summary>
        /// Encrypts a single round, not including whitening
        /// </summary>
        /// <param name="plaintext">The plaintext bits</param>
        /// <param name="roundkey">The roundkey</param>
        /// <param name="lastRound">Indicates, if this is the last round without 2nd permutation</param>
        /// <returns></returns>
        private int EncryptSingleRound(int plaintext, int roundkey, bool lastRound = false)
        {
            // A round is a key XOR, then the S-box on each of the four nibbles, then the bit
            // permutation. For example, state 0 with key 0x1234 gives 0x1234, and nibbles 1,2,3,4
            // map to 5,F,8,B, giving 0x5F8B.
            var r = plaintext ^ (roundkey & 0xffff);
            r = ((SBox4[(r & 0xf000) >> 12]) << 12) | ((SBox4[(r & 0xf00) >> 8]) << 8) |
                ((SBox4[(r & 0xf0) >> 4]) << 4) | ((SBox4[r & 0xf]));
            // Each source bit goes to exactly one target bit, so the result stays 16 bits. In "1 &
            // r >> n" the shift binds first. This mapping must stay the inverse of the one in
            // DecryptSingleRound.
            if (!lastRound)
                r = ((1 & r) << 6) | // bit 0  -> 6     
                    (((1 & r >> 1)) << 13) | // bit 1  -> 13   
                    (((1 & r >> 2)) << 2) | // bit 2  -> 2
                    (((1 & r >> 3)) << 11) | // bit 3  -> 11
                    (((1 & r >> 4)) << 9) | // bit 4  -> 9
                    (((1 & r >> 5)) << 10) | // bit 5  -> 10
                    (((1 & r >> 6)) << 7) | // bit 6  -> 7
                    (((1 & r >> 7)) << 4) | // bit 7  -> 4
                    (((1 & r >> 8)) << 8) | // bit 8  -> 8
                    (((1 & r >> 9)) << 14) | // bit 9  -> 14
                    (((1 & r >> 10)) << 12) | // bit 10 -> 12
                    (((1 & r >> 11)) << 3) | // bit 11 -> 3
                    (((1 & r >> 12)) << 15) | // bit 12 -> 15
                    (((1 & r >> 13)) << 1) | // bit 13 -> 1
                    ((1 & r >> 14)) | //bit 14 ->0 
                    (((1 & r >> 15)) << 5); //bit 15 -> 5
            return r;
        }

        /// <summary>
        /// Decrypts a single round, not including whitening
        /// </summary>
        /// <param name="ciphertext">The ciphertext bits</param>
        /// <param name="roundkey">The roundkey</param>
        /// <param name="lastRound">Indicates, if this is the last round without 2nd permutation</param>
        /// <returns></returns>
        private int DecryptSingleRound(int ciphertext, int roundkey, bool lastRound = false)
        {
            var r = ciphertext;
            // This table inverts the permutation in EncryptSingleRound (bit 0 goes to 6 there, and
            // bit 6 goes to 0 here). Together with SBox4r and the key XOR, it undoes a round in
            // reverse order.
            if (!lastRound)
                r = ((1 & ciphertext) << 14) | // bit 0  -> 14
                    (((1 & ciphertext >> 1)) << 13) | // bit 1  -> 13
                    (((1 & ciphertext >> 2)) << 2) | // bit 2  -> 2
                    (((1 & ciphertext >> 3)) << 11) | // bit 3  -> 11
                    (((1 & ciphertext >> 4)) << 7) | // bit 4  -> 7
                    (((1 & ciphertext >> 5)) << 15) | // bit 5  -> 15
                    (((1 & ciphertext >> 6)) << 0) | // bit 6  -> 0
                    (((1 & ciphertext >> 7)) << 6) | // bit 7  -> 6
                    (((1 & ciphertext >> 8)) << 8) | // bit 8  -> 8
                    (((1 & ciphertext >> 9)) << 4) | // bit 9  -> 4
                    (((1 & ciphertext >> 10)) << 5) | // bit 10 -> 5
                    (((1 & ciphertext >> 11)) << 3) | // bit 11 -> 3
                    (((1 & ciphertext >> 12)) << 10) | // bit 12 -> 10
                    (((1 & ciphertext >> 13)) << 1) | // bit 13 -> 1
                    (((1 & ciphertext >> 14)) << 9) | // bit 14 -> 9
                    (((1 & ciphertext >> 15)) << 12); // bit 15 -> 12
            r = ((SBox4r[(r & 0xf000) >> 12]) << 12) | ((SBox4r[(r & 0xf00) >> 8]) << 8) |
                ((SBox4r[(r & 0xf0) >> 4]) << 4) | ((SBox4r[r & 0xf]));
            r ^= (roundkey & 0xffff);
            return r;
        }

        /// <summary>
        /// Encrypts a given plaintext byte-array
        /// </summary>
        /// <param name="plaintext">plaintext</param>
        /// <param name="roundkeys">roundkeys</param>
        /// <returns>ciphertext</returns>
        public byte[] Encrypt(byte[] plaintext, int[] roundkeys)
        {
            //Add one or two padding bytes, each holding the number of padding bytes
            var padding = 2 - (plaintext.Length % 2);
            // Padding is always added, even to even lengths, so Decrypt can read the count from
            // the last byte. Three bytes become four ending 1, four bytes become six ending 2,2,
            // and an empty array becomes {2,2}.
            var tmp = new byte[plaintext.Length + padding];
            Array.Copy(plaintext, tmp, plaintext.Length);
            // With padding 1, both indices name the same last byte.
            tmp[tmp.Length - padding] = tmp[tmp.Length - 1] = (byte)padding;
            plaintext = tmp;
            var result = new byte[plaintext.Length];
            // Each plaintext block is XORed with the previous ciphertext block. Starting at 0
            // leaves the first block unchanged before encryption.
            ushort previousCipherblock = 0; //same as IV

            for (var i = 0; i < plaintext.Length; i += 2)
            {
                //Get next 16bit plaintextblock
                var plaintextblock = BitConverter.ToUInt16(plaintext, i);

                //Xor plaintextblock with last ciphertextblock
                plaintextblock = (ushort)(plaintextblock ^ previousCipherblock);

                //encrypt the block
                var ciphertextblock = (ushort)Encrypt(plaintextblock, roundkeys);

                //send to result
                var temp = BitConverter.GetBytes(previousCipherblock = ciphertextblock);

                //save to result
                result[i] = temp[0];
                result[i + 1] = temp[1];
            }



            return result;
        }

        /// <summary>
        /// Decrypts a given ciphertext byte-array
        /// </summary>
        /// <param name="ciphertext">ciphertext</param>
        /// <param name="roundkeys">roundkeys</param>
        /// <returns>plaintext</returns>
        public byte[] Decrypt(byte[] ciphertext, int[] roundkeys)
        {
            // Encrypt output always has an even length, so an odd length cannot have come from it.
            if ((ciphertext.Length % 2) == 1)
            {
                throw new ArgumentException("Ciphertext must be of even length");
            }
            var result = new byte[ciphertext.Length];

            ushort previousCipherblock = 0; //same as IV

            for (var i = 0; i < result.Length; i += 2)
            {
                //Get next 16bit cipherblock
                var cipherblock = BitConverter.ToUInt16(ciphertext, i);

                //Decrypt block with CBC-Xor
                var plaintextblock = (ushort)(Decrypt(cipherblock, roundkeys) ^ previousCipherblock);

                //Set that the current cipherblocks is the next reference
                previousCipherblock = cipherblock;

                //send to result
                var temp = BitConverter.GetBytes(plaintextblock);

                //save to result
                result[i] = temp[0];
                result[i + 1] = temp[1];
            }
            //Remove the padding bytes that encryption added
            Array.Resize(ref result, result.Length - result[result.Length - 1]);
            // The padding removal above reads only the last byte as the count. An empty ciphertext
            // has no last byte and throws, and a count larger than the length makes Array.Resize
            // throw.
            return result;
        }
    }
}
