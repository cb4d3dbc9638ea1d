/*
 * Decompresses a complete gzip byte array in memory and returns the inflated bytes, handling the
 * stored, fixed-Huffman and dynamic-Huffman DEFLATE block types. Inflate checks and skips the
 * header, sizes the output from the length in the last four bytes, then decodes blocks until one
 * has its final-block bit set. All decoder state, including the input cursor and the output
 * position, lives in static fields shared by every caller; Inflate fills them, the helpers advance
 * them and the finally block clears them. readBits and readCode take bits least-significant first,
 * and createHuffmanTree turns code lengths into the array trees readCode walks.
 */
using System;
using System.IO;

namespace IXTADOR.Core
{
    public class GZIP
    {
        private const int FTEXT_MASK = 1;
        private const int FHCRC_MASK = 2;
        private const int FEXTRA_MASK = 4;
        private const int FNAME_MASK = 8;
        private const int FCOMMENT_MASK = 16;
        private const int BTYPE_NONE = 0;
        private const int BTYPE_FIXED = 1;
        private const int BTYPE_DYNAMIC = 2;
        private const int BTYPE_RESERVED = 3;
        private const int MAX_BITS = 16;
        private const int MAX_CODE_LITERALS = 287;
        private const int MAX_CODE_DISTANCES = 31;
        private const int MAX_CODE_LENGTHS = 18;
        private const int EOB_CODE = 256;

        /// <summary>
        /// Input cursor: buffer_index is the next unread byte, buffer_byte the byte being consumed
        /// and buffer_bit how many of its low bits are already used; buffer_bit 0 means the next
        /// read loads a fresh byte.
        /// </summary>
        private static byte[] buffer;
        private static int buffer_index;
        private static int buffer_byte;
        private static int buffer_bit;
        /// <summary>
        /// Output array sized from the trailer; uncompressed_index is the next write position.
        /// </summary>
        private static byte[] uncompressed;
        private static int uncompressed_index;
        /// <summary>
        /// Per-call lookup tables, set up by Inflate and cleared in its finally block.
        /// </summary>
        private static byte[] length_extra_bits;
        private static short[] length_values;
        private static byte[] distance_extra_bits;
        private static short[] distance_values;
        private static byte[] dynamic_length_order;

        public static byte[] Inflate(byte[] gzip)
        {
            try
            {
                buffer = gzip;

                // Reading least-significant bits first, the magic bytes 1F 8B come back as 0x8b1f;
                // the next byte must be compression method 8, deflate.
                if (readBits(16) != 0x8b1f || readBits(8) != 8)
                    throw new IOException("Invalid GZIP format");

                // Only the extra, name, comment and header-CRC flags change what is skipped; the
                // text flag is ignored.
                int flags = readBits(8);

                // Skip modification time, extra flags and operating system
                buffer_index += 6;

                // Skip extra data
                if ((flags & FEXTRA_MASK) != 0)
                    buffer_index += readBits(16);

                // Skip original filename
                if ((flags & FNAME_MASK) != 0)
                    while (buffer[buffer_index++] != 0) ;

                // Skip comment
                if ((flags & FCOMMENT_MASK) != 0)
                    while (buffer[buffer_index++] != 0) ;

                // Skip CRC
                if ((flags & FHCRC_MASK) != 0)
                    buffer_index += 2;

                // Read the uncompressed size from the trailer
                int offset = buffer_index;
                // The last four bytes hold the uncompressed length, little-endian; header fields
                // are read on byte boundaries, so buffer_bit is 0 here and is still 0 after 32
                // bits.
                buffer_index = buffer.Length - 4;
                // Low half OR high half shifted by 16: trailer bytes 10 27 00 00 give 0x2710 =
                // 10000, so exactly that many bytes are allocated and every block writes into this
                // array.
                uncompressed = new byte[readBits(16) | readBits(16) << 16];
                // Moves the cursor back to the first compressed byte after the header.
                buffer_index = offset;

                // Both length tables are indexed by length code minus 257: code 265 is index 8,
                // base 11 with one extra bit, so length 11 or 12; code 285 is index 28, length 258
                // with no extra bits.
                length_extra_bits = new byte[] {
					0,0,0,0,0,0,0,0,1,1,1,1,2,2,2,2,3,3,3,3,4,4,4,4,5,5,5,5,0,99,99 };

                length_values = new short[] {
					3,4,5,6,7,8,9,10,11,13,15,17,19,23,27,31,35,43,51,59,67,83,99,115,131,163,195,227,258,0,0 };

                // Both distance tables are indexed by distance code 0 to 29: code 4 gives base 5
                // with one extra bit, so distance 5 or 6.
                distance_extra_bits = new byte[] {
					0,0,0,0,1,1,2,2,3,3,4,4,5,5,6,6,7,7,8,8,9,9,10,10,11,11,12,12,13,13 };

                distance_values = new short[] {
					1,2,3,4,5,7,9,13,17,25,33,49,65,97,129,193,257,385,513,769,1025,
					1537,2049,3073,4097,6145,8193,12289,16385,24577 };

                // Order in which a dynamic block header sends the 3-bit lengths of the 19
                // code-length symbols.
                dynamic_length_order = new byte[] {
					16,17,18,0,8,7,9,6,10,5,11,4,12,3,13,2,14,1,15 };

                int last_block;

                // Each block begins with its final-block bit and then a 2-bit type; type 3 is
                // rejected.
                do
                {
                    last_block = readBits(1);

                    switch (readBits(2))
                    {
                        case BTYPE_NONE:
                            inflateStored();
                            break;
                        case BTYPE_FIXED:
                            inflateFixed();
                            break;
                        case BTYPE_DYNAMIC:
                            inflateDynamic();
                            break;
                        default:
                            throw new IOException("Invalid GZIP block");
                    }
                } while (last_block == 0);

                return uncompressed;
            }
            finally
            {
                // Runs on success and on exception, so no cursor or output carries into the next
                // call; the returned array reference was taken before this reset.
                uncompressed_index = buffer_bit = buffer_byte = buffer_index = 0;
                dynamic_length_order = null;
                distance_extra_bits = null;
                length_extra_bits = null;
                uncompressed = null;
                buffer = null;
                distance_values = null;
                length_values = null;
            }
        }

        /// <summary>
        /// Stored block: the data is byte-aligned, then come a 16-bit length, its 16-bit complement
        /// and that many raw bytes.
        /// </summary>
        private static void inflateStored()
        {
            // Zeroing buffer_bit drops the unread bits of the current byte; buffer_index already
            // points past it, so the next readBits starts on the following byte.
            buffer_bit = 0;

            int length = readBits(16);

            // Skip checksum
            readBits(16);

            // The second 16-bit field was read and discarded without comparing it with length; the
            // raw bytes go straight from input to output.
            Array.Copy(buffer, buffer_index, uncompressed, uncompressed_index, length);

            buffer_index += length;
            uncompressed_index += length;
        }

        /// <summary>
        /// Uses the fixed DEFLATE code: literals 0-143 take 8 bits, 144-255 take 9, 256-279 take 7
        /// and 280-287 take 8, and all 32 distance codes take 5 bits.
        /// </summary>
        private static void inflateFixed()
        {
            byte[] literal_bits = new byte[288];

            for (int i = 0; i < 144; i++)
                literal_bits[i] = 8;

            for (int i = 144; i < 256; i++)
                literal_bits[i] = 9;

            for (int i = 256; i < 280; i++)
                literal_bits[i] = 7;

            for (int i = 280; i < 288; i++)
                literal_bits[i] = 8;

            int[] literal_tree = createHuffmanTree(literal_bits, MAX_CODE_LITERALS);

            byte[] distance_bits = new byte[32];

            for (int i = 0; i < distance_bits.Length; i++)
                distance_bits[i] = 5;

            int[] distance_tree = createHuffmanTree(distance_bits, MAX_CODE_DISTANCES);

            inflateBlock(literal_tree, distance_tree);
        }

        /// <summary>
        /// The three header fields give 257-288 literal/length codes, 1-32 distance codes and 4-19
        /// code-length codes; readBits(5) = 29 gives 286 literal codes.
        /// </summary>
        private static void inflateDynamic()
        {
            int literal_count = readBits(5) + 257;
            int distance_count = readBits(5) + 1;
            int bitlen_count = readBits(4) + 4;

            // Entries not sent stay 0 and so get no code in the length tree.
            byte[] lengthbits = new byte[19];

            for (int i = 0; i < bitlen_count; i++)
                lengthbits[dynamic_length_order[i]] = (byte)readBits(3);

            int[] length_tree = createHuffmanTree(lengthbits, MAX_CODE_LENGTHS);

            // Literal and distance lengths are decoded as one sequence because a repeat code may
            // run across the boundary between them; the result is then split in two.
            byte[] all_bits = decodeCodeLengths(length_tree, literal_count + distance_count);

            byte[] bits = new byte[literal_count];
            Array.Copy(all_bits, bits, literal_count);

            // max_code is the last symbol index, so every sent length is placed in the tree.
            int[] literal_tree = createHuffmanTree(bits, literal_count - 1);

            bits = new byte[distance_count];
            Array.Copy(all_bits, literal_count, bits, 0, distance_count);

            int[] distance_tree = createHuffmanTree(bits, distance_count - 1);

            inflateBlock(literal_tree, distance_tree);
        }

        /// <summary>
        /// Decodes symbols until end-of-block 256: values below 256 are bytes written as they are,
        /// and values above are length codes, each followed by a distance code.
        /// </summary>
        private static void inflateBlock(int[] literal_tree, int[] distance_tree)
        {
            int code;

            while ((code = readCode(literal_tree)) != EOB_CODE)
            {
                if (code > EOB_CODE) // same as code >= 257
                {
                    // Decode length values
                    code -= 257; // same as code -= EOB_CODE + 1

                    int length = length_values[code];
                    byte extra_bits = length_extra_bits[code];

                    if (extra_bits > 0)
                        length += readBits(extra_bits);

                    // Decode distance values
                    code = readCode(distance_tree);

                    int distance = distance_values[code];
                    extra_bits = distance_extra_bits[code];

                    if (extra_bits > 0)
                        distance += readBits(extra_bits);

                    // Copies one byte at a time so an overlapping match repeats bytes it just
                    // wrote: after "a", distance 1 and length 4 add "aaaa".
                    for (int i = 0, offset = uncompressed_index - distance; i < length; i++)
                        uncompressed[uncompressed_index++] = uncompressed[offset + i];
                }
                else
                {
                    // Literal character
                    uncompressed[uncompressed_index++] = (byte)code;
                }
            }
        }

        /// <summary>
        /// Returns the next n bits, least-significant first. With buffer_bit 5 and n 4, the current
        /// byte gives its top 3 bits and the loop adds the next byte shifted left by 3; buffer_bit
        /// becomes (5 + 4) &amp; 7 = 1 and the result is masked to 4 bits.
        /// </summary>
        private static int readBits(int n)
        {
            int b;

            if (buffer_bit != 0)
            {
                b = buffer_byte >> buffer_bit;
            }
            else
            {
                b = buffer[buffer_index++] & 0xFF;
                buffer_byte = b;
            }

            int bits = b;

            for (int position = 8 - buffer_bit; position < n; position += 8)
            {
                buffer_byte = buffer[buffer_index++] & 0xFF;
                bits |= buffer_byte << position;
            }

            // When the total is a multiple of 8 the last byte is used up, and buffer_bit 0 makes
            // the next read load a new one.
            buffer_bit = (buffer_bit + n) & 7;

            return bits & ((1 << n) - 1);
        }

        /// <summary>
        /// Walks the tree one input bit at a time from the root at tree[0]: a 0 bit follows the
        /// child index in the upper 16 bits and a 1 bit the one in the lower 16. A negative entry
        /// is a leaf whose low 16 bits are the symbol. It shares the cursor with readBits, so calls
        /// to the two can be mixed.
        /// </summary>
        private static int readCode(int[] tree)
        {
            int branch = tree[0];

            while (branch >= 0)
            {
                if (buffer_bit == 0)
                    buffer_byte = buffer[buffer_index++] & 0xFF;

                if ((buffer_byte & (1 << buffer_bit)) == 0)
                    branch = tree[branch >> 16];
                else
                    branch = tree[branch & 0xFFFF];

                buffer_bit = (buffer_bit + 1) & 7;
            }

            return branch & 0xFFFF;
        }

        /// <summary>
        /// Builds the canonical Huffman tree for symbols 0..max_code as a flat array with the root
        /// at index 0; a child slot holding 0 means no child yet, which works because the root is
        /// never a child.
        /// </summary>
        private static int[] createHuffmanTree(byte[] bits, int max_code)
        {
            int[] bl_count = new int[17];

            for (int i = 0; i < bits.Length; i++)
                bl_count[bits[i]]++;

            int code = 0;
            // Zeroing after counting keeps unused symbols, whose length is 0, from shifting the
            // codes.
            bl_count[0] = 0;

            int[] next_code = new int[17];

            // First code for each length: lengths B=1, A=2, C=3, D=3 give bl_count 1, 1, 2 and
            // next_code 0, 2, 6 for lengths 1 to 3, so B=0, A=10, C=110, D=111.
            for (int i = 1; i <= 16; i++)
                next_code[i] = code = (code + bl_count[i - 1]) << 1;

            // A valid prefix code with max_code + 1 leaves has at most 2 * max_code + 1 nodes,
            // within the (max_code << 1) + 16 slots.
            int[] tree = new int[(max_code << 1) + 16];
            int tree_end = 1;

            for (int i = 0; i <= max_code; i++)
            {
                int len = bits[i];

                if (len != 0)
                {
                    code = next_code[len]++;

                    int index = 0;
                    // Inserts the code starting from its most significant bit, the order in which
                    // readCode takes stream bits; tree_end is the next free slot.
                    for (int position = len - 1; position >= 0; position--)
                    {
                        if ((code & (1 << position)) == 0)
                        {
                            int node = tree[index] >> 16;

                            if (node == 0)
                            {
                                tree[index] |= tree_end << 16;
                                index = tree_end++;
                            }
                            else
                            {
                                index = node;
                            }
                        }
                        else
                        {
                            int node = tree[index] & 0xFFFF;

                            if (node == 0)
                            {
                                tree[index] |= tree_end;
                                index = tree_end++;
                            }
                            else
                            {
                                index = node;
                            }
                        }
                    }

                    // The sign bit marks the slot as a leaf and the low bits hold the symbol that
                    // readCode returns.
                    tree[index] = unchecked((int)(0x80000000 | i));
                }
            }

            return tree;
        }

        /// <summary>
        /// Symbols 0-15 are lengths; 16 repeats the previous length 3-6 times, 17 writes 3-10 zeros
        /// and 18 writes 11-138 zeros. For example, 16 with extra bits 2 writes the previous length
        /// 5 times.
        /// </summary>
        private static byte[] decodeCodeLengths(int[] length_tree, int count)
        {
            byte[] bits = new byte[count];

            int i = 0;
            uint code = 0;
            uint previous_code = 0;

            while (i < count)
            {
                code = (uint)readCode(length_tree);

                if (code >= 16)
                {
                    uint length = 0;

                    if (code == 16)
                    {
                        length = (uint)(3 + readBits(2));
                        code = previous_code;
                    }
                    else if (code == 17)
                    {
                        length = (uint)(3 + readBits(3));
                        code = 0;
                    }
                    else
                    {
                        length = (uint)(11 + readBits(7));
                        code = 0;
                    }

                    while (length-- > 0)
                        bits[i++] = (byte)code;
                }
                else if (code != 0)
                {
                    bits[i++] = (byte)code;
                }
                else
                {
                    // bits starts zero-filled, so a zero length only advances i.
                    i++;
                }

                // After 17 or 18 code is 0, so a following 16 repeats zero.
                previous_code = code;
            }

            return bits;
        }
    }
}
