/*
 * Holds a fixed set of texts as one byte array and hands each out through a numbered accessor that
 * turns a slice of the array into a string on first use. The static constructor fills the array
 * and transforms every byte in place before any accessor can run, so Decode always reads
 * transformed bytes. Each accessor names its slot, start and length. Decode reads that slice as
 * UTF-8 and stores the result in the shared CachedStrings slot, so later calls skip decoding. A
 * token-refresh delegate for the client namespace is declared alongside.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Strings
{
    /// <summary>
    /// The layout attribute only affects where instance fields go and how strings marshal to native
    /// code; this class has only static members, so neither changes what the accessors return.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable
	{
			/// <summary>
			/// Holds all texts back to back. After the static constructor it contains the
			/// transformed bytes that Decode reads, so writing to it later would change only texts
			/// that are not cached yet.
			/// </summary>
			internal static byte[] EncodedBytes;
			/// <summary>
			/// One slot per accessor; a null slot means that text has not been decoded yet.
			/// </summary>
			internal static string[] CachedStrings;
			/// <summary>
			/// The index, offset and length must belong to the same entry, because the cache slot
			/// is keyed only by index and later calls never look at the bytes again.
			/// </summary>
			private static string Decode(int index, int offset, int length)
			{
				// Encoding.GetString throws if offset plus length runs past the end of the array,
				// so every offset and length pair has to stay inside it.
				string stringValue = Encoding.UTF8.GetString(EncodedBytes, offset, length);
				// Storing here makes the accessor's null-coalescing check succeed from the second
				// call on; if two threads miss at once, both decode the same bytes and store equal
				// strings.
				CachedStrings[index] = stringValue;
				return stringValue;
			}
			/// <summary>
			/// Offsets chain: each entry starts where the previous one ends, so entry 0 covers
			/// bytes 0 to 14, entry 1 starts at 0 + 15 = 15 and entry 2 starts at 15 + 7 = 22.
			/// </summary>
			public static string CachedText0() => CachedStrings[0] ?? Decode(0, 0, 15);
			public static string CachedText1() => CachedStrings[1] ?? Decode(1, 15, 7);
			public static string CachedText2() => CachedStrings[2] ?? Decode(2, 22, 3);
			public static string CachedText3() => CachedStrings[3] ?? Decode(3, 25, 6);
			public static string CachedText4() => CachedStrings[4] ?? Decode(4, 31, 12);
			public static string CachedText5() => CachedStrings[5] ?? Decode(5, 43, 1);
			public static string CachedText6() => CachedStrings[6] ?? Decode(6, 44, 16);
			public static string CachedText7() => CachedStrings[7] ?? Decode(7, 60, 13);
			public static string CachedText8() => CachedStrings[8] ?? Decode(8, 73, 7);
			public static string CachedText9() => CachedStrings[9] ?? Decode(9, 80, 6);
			public static string CachedText10() => CachedStrings[10] ?? Decode(10, 86, 9);
			public static string CachedText11() => CachedStrings[11] ?? Decode(11, 95, 7);
			public static string CachedText12() => CachedStrings[12] ?? Decode(12, 102, 8);
			public static string CachedText13() => CachedStrings[13] ?? Decode(13, 110, 1);
			public static string CachedText14() => CachedStrings[14] ?? Decode(14, 111, 7);
			public static string CachedText15() => CachedStrings[15] ?? Decode(15, 118, 9);
			public static string CachedText16() => CachedStrings[16] ?? Decode(16, 127, 6);
			public static string CachedText17() => CachedStrings[17] ?? Decode(17, 133, 7);
			public static string CachedText18() => CachedStrings[18] ?? Decode(18, 140, 7);
			public static string CachedText19() => CachedStrings[19] ?? Decode(19, 147, 6);
			public static string CachedText20() => CachedStrings[20] ?? Decode(20, 153, 4);
			public static string CachedText21() => CachedStrings[21] ?? Decode(21, 157, 6);
			public static string CachedText22() => CachedStrings[22] ?? Decode(22, 163, 9);
			public static string CachedText23() => CachedStrings[23] ?? Decode(23, 172, 18);
			public static string CachedText24() => CachedStrings[24] ?? Decode(24, 190, 9);
			public static string CachedText25() => CachedStrings[25] ?? Decode(25, 199, 7);
			public static string CachedText26() => CachedStrings[26] ?? Decode(26, 206, 5);
			public static string CachedText27() => CachedStrings[27] ?? Decode(27, 211, 5);
			public static string CachedText28() => CachedStrings[28] ?? Decode(28, 216, 6);
			public static string CachedText29() => CachedStrings[29] ?? Decode(29, 222, 8);
			public static string CachedText30() => CachedStrings[30] ?? Decode(30, 230, 13);
			public static string CachedText31() => CachedStrings[31] ?? Decode(31, 243, 9);
			public static string CachedText32() => CachedStrings[32] ?? Decode(32, 252, 11);
			public static string CachedText33() => CachedStrings[33] ?? Decode(33, 263, 4);
			public static string CachedText34() => CachedStrings[34] ?? Decode(34, 267, 26);
			public static string CachedText35() => CachedStrings[35] ?? Decode(35, 293, 2);
			public static string CachedText36() => CachedStrings[36] ?? Decode(36, 295, 7);
			public static string CachedText37() => CachedStrings[37] ?? Decode(37, 302, 7);
			public static string CachedText38() => CachedStrings[38] ?? Decode(38, 309, 4);
			public static string CachedText39() => CachedStrings[39] ?? Decode(39, 313, 3);
			public static string CachedText40() => CachedStrings[40] ?? Decode(40, 316, 24);
			public static string CachedText41() => CachedStrings[41] ?? Decode(41, 340, 76);
			public static string CachedText42() => CachedStrings[42] ?? Decode(42, 416, 7);
			public static string CachedText43() => CachedStrings[43] ?? Decode(43, 423, 21);
			public static string CachedText44() => CachedStrings[44] ?? Decode(44, 444, 7);
			public static string CachedText45() => CachedStrings[45] ?? Decode(45, 451, 47);
			public static string CachedText46() => CachedStrings[46] ?? Decode(46, 498, 19);
			public static string CachedText47() => CachedStrings[47] ?? Decode(47, 517, 5);
			public static string CachedText48() => CachedStrings[48] ?? Decode(48, 522, 6);
			public static string CachedText49() => CachedStrings[49] ?? Decode(49, 528, 9);
			public static string CachedText50() => CachedStrings[50] ?? Decode(50, 537, 6);
			public static string CachedText51() => CachedStrings[51] ?? Decode(51, 543, 7);
			public static string CachedText52() => CachedStrings[52] ?? Decode(52, 550, 5);
			public static string CachedText53() => CachedStrings[53] ?? Decode(53, 555, 3);
			public static string CachedText54() => CachedStrings[54] ?? Decode(54, 558, 7);
			public static string CachedText55() => CachedStrings[55] ?? Decode(55, 565, 12);
			public static string CachedText56() => CachedStrings[56] ?? Decode(56, 577, 10);
			public static string CachedText57() => CachedStrings[57] ?? Decode(57, 587, 9);
			public static string CachedText58() => CachedStrings[58] ?? Decode(58, 596, 4);
			public static string CachedText59() => CachedStrings[59] ?? Decode(59, 600, 5);
			public static string CachedText60() => CachedStrings[60] ?? Decode(60, 605, 15);
			public static string CachedText61() => CachedStrings[61] ?? Decode(61, 620, 14);
			public static string CachedText62() => CachedStrings[62] ?? Decode(62, 634, 17);
			public static string CachedText63() => CachedStrings[63] ?? Decode(63, 651, 22);
			public static string CachedText64() => CachedStrings[64] ?? Decode(64, 673, 83);
			/// <summary>
			/// Last entry: it starts at 756 and takes 9 bytes, so it reads indices 756 to 764, the
			/// highest bytes any accessor touches.
			/// </summary>
			public static string CachedText65() => CachedStrings[65] ?? Decode(65, 756, 9);

			/// <summary>
			/// The runtime runs this once, before the first use of any member, so the array is
			/// already transformed when an accessor first calls Decode.
			/// </summary>
			static StringTable()
			{
				// Sized to 66 to match CachedText0 through CachedText65, with every slot starting
				// null.
				CachedStrings = new string[66];
				EncodedBytes = new byte[]
				{
						238, 194, 201, 197, 222, 206, 200, 253, 208, 204,
						214, 200, 194, 194, 214, 225, 211, 218, 212, 201,
						223, 219, 203, 216, 208, 221, 209, 197, 223, 193,
						209, 226, 239, 233, 168, 234, 226, 230, 233, 227,
						246, 163, 168, 168, 194, 238, 229, 233, 234, 250,
						252, 185, 253, 243, 245, 248, 252, 231, 176, 185,
						215, 226, 224, 253, 133, 153, 129, 147, 143, 155,
						133, 130, 140, 161, 133, 128, 148, 130, 150, 197,
						213, 142, 139, 156, 140, 140, 211, 138, 151, 145,
						152, 158, 153, 156, 135, 178, 165, 164, 172, 171,
						183, 170, 133, 160, 163, 164, 165, 148, 180, 171,
						228, 172, 180, 185, 183, 172, 176, 187, 191, 178,
						188, 189, 181, 178, 162, 178, 176, 189, 75, 69,
						79, 92, 94, 76, 77, 65, 78, 74, 78, 70,
						84, 78, 74, 66, 83, 85, 95, 84, 91, 77,
						91, 88, 86, 91, 95, 93, 82, 70, 65, 80,
						127, 110, 108, 127, 97, 102, 111, 104, 111, 98,
						105, 109, 112, 104, 109, 102, 127, 118, 121, 112,
						114, 64, 105, 109, 126, 124, 113, 117, 115, 115,
						113, 116, 28, 14, 27, 13, 28, 0, 28, 0,
						13, 13, 9, 21, 9, 21, 6, 4, 8, 28,
						29, 24, 26, 18, 21, 19, 2, 18, 2, 26,
						19, 19, 0, 20, 33, 46, 39, 63, 43, 61,
						56, 63, 35, 45, 51, 34, 52, 46, 52, 49,
						51, 52, 54, 43, 59, 60, 51, 47, 54, 58,
						62, 54, 50, 62, 39, 37, 197, 216, 193, 221,
						199, 192, 194, 206, 209, 194, 212, 201, 210, 211,
						212, 214, 128, 148, 151, 221, 215, 222, 208, 205,
						211, 215, 158, 210, 217, 218, 155, 212, 250, 226,
						167, 255, 188, 226, 233, 229, 246, 247, 240, 187,
						169, 168, 190, 180, 171, 171, 160, 168, 177, 234,
						239, 248, 224, 242, 252, 253, 213, 229, 241, 244,
						158, 142, 171, 134, 128, 129, 137, 142, 150, 138,
						143, 143, 175, 129, 170, 128, 159, 159, 157, 157,
						189, 197, 160, 169, 151, 146, 157, 178, 159, 131,
						141, 169, 168, 190, 161, 165, 170, 142, 171, 168,
						172, 183, 156, 182, 169, 181, 175, 153, 232, 226,
						224, 191, 187, 231, 235, 238, 225, 227, 182, 181,
						229, 182, 226, 226, 118, 111, 77, 95, 71, 76,
						73, 3, 102, 74, 65, 77, 86, 70, 64, 121,
						126, 82, 89, 85, 110, 94, 88, 121, 87, 69,
						89, 82, 83, 25, 87, 70, 37, 120, 124, 104,
						122, 124, 35, 34, 119, 112, 101, 115, 98, 98,
						114, 108, 121, 126, 107, 38, 107, 108, 121, 111,
						77, 122, 116, 44, 57, 98, 103, 112, 24, 24,
						71, 70, 29, 26, 14, 30, 1, 17, 9, 17,
						18, 14, 11, 11, 9, 84, 27, 24, 18, 19,
						67, 9, 19, 1, 23, 20, 2, 40, 0, 12,
						58, 46, 117, 60, 61, 42, 62, 107, 54, 34,
						50, 38, 35, 51, 27, 44, 62, 102, 119, 42,
						43, 61, 47, 62, 32, 58, 32, 37, 63, 56,
						58, 38, 133, 200, 201, 197, 194, 128, 207, 204,
						206, 207, 143, 194, 199, 203, 200, 138, 149, 207,
						202, 216, 208, 204, 218, 216, 192, 156, 195, 197,
						215, 195, 199, 199, 239, 232, 231, 251, 234, 252,
						239, 236, 238, 239, 243, 212, 210, 196, 231, 228,
						246, 247, 199, 240, 250, 251, 253, 233, 247, 204,
						227, 229, 247, 229, 224, 240, 142, 143, 137, 157,
						139, 176, 137, 131, 134, 134, 132, 133, 143, 149,
						129, 134, 142, 146, 151, 151, 144, 158, 145, 152,
						151, 158, 145, 152, 154, 146, 140, 129, 175, 185,
						166, 168, 162, 144, 162, 184, 175, 161, 165, 179,
						130, 181, 171, 181, 153, 180, 182, 183, 187, 188,
						168, 180, 189, 189, 132, 190, 189, 178, 186, 245,
						66, 74, 91, 9, 75, 87, 92, 68, 80, 70,
						68, 100, 94, 66, 71, 80, 78, 94, 111, 80,
						74, 87, 125, 94, 81, 86, 67, 66, 98, 88,
						95, 80, 100, 72, 50, 85, 90, 106, 109, 96,
						65, 106, 116, 120, 90, 101, 113, 108, 118, 127,
						89, 126, 123, 113, 104, 65, 101, 124, 98, 122,
						74, 37, 45, 45, 12, 14, 80, 94, 93, 92,
						92, 11, 6, 80, 1, 87, 81, 59, 32, 0,
						12, 18, 27, 28, 80, 59, 21, 28, 30, 3,
						17, 21, 42, 52, 24, 28, 47, 37, 60, 21,
						10, 38, 45, 33, 50, 34, 36, 2, 42, 46,
						33, 43, 46, 117, 59, 42, 46, 45, 57, 60,
						60, 32, 39, 52, 36
				};
				// Works in place over the whole array. XOR is its own inverse, so running this
				// loop a second time would undo it; it has to run exactly once, and the static
				// constructor ensures that.
				for (int c = 0; c < EncodedBytes.Length; c++)
				{
					// Each byte's key is its position XOR 0xAA, cut to the low 8 bits by the byte
					// cast: position 1 gives 0xAB, position 2 gives 0xA8, and position 256 gives
					// the same key as position 0.
					EncodedBytes[c] = (byte)(EncodedBytes[c] ^ c ^ 0xAA);
				}
			}
	}
}

namespace Device.Dialpad.Client
{
    /// <summary>
    /// Takes the current token and returns a task whose result is the token to use next, so callers
    /// can await the renewal without blocking a thread.
    /// </summary>
    public delegate Task<UC.Common.Core.AccessToken> RefreshTokenDelegate(UC.Common.Core.AccessToken token);
}
