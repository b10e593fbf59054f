/*
 * Decodes strings by XOR against a 16-byte key table read from an embedded manifest resource of
 * the executing assembly. Decode forwards to a singleton built on first use, whose static
 * constructor sets up the resource name provider before loading the table. Each character is XORed
 * with the table byte chosen by the key's low four bits, OR'ed with the key itself.
 */
using System.IO;
using System.Reflection;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
	internal sealed class StringDecoder
	{
		public static string Decode(string text, int key)
		{
			return KeyTable.Instance.Decode(text, key);
		}

		public static string GetResourceName()
		{
			char[] chars = "ùôòí".ToCharArray();
			int index = chars.Length;
			while ((index = index - 1) >= 0)
			{
				// The resource name is kept XORed with 155 and restored in place, one character at
				// a time.
				chars[index] = (char)(chars[index] ^ 155);
			}
			return new string(chars);
		}

		private sealed class KeyTable
		{
			private static readonly ResourceNameProvider resourceNameProvider;

			public static readonly KeyTable Instance;

			private byte[] keyBytes;

			static KeyTable()
			{
				resourceNameProvider = new ResourceNameProvider(GetResourceName);
				Instance = new KeyTable();
			}

			private KeyTable()
			{
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider.Invoke());
				if (manifestResourceStream != null)
				{
					keyBytes = new byte[16];
					manifestResourceStream.Read(keyBytes, 0, keyBytes.Length);
				}
			}

			public string Decode(string text, int key)
			{
				int index = text.Length;
				char[] chars = text.ToCharArray();
				while ((index = index - 1) >= 0)
				{
					// key & 15 keeps the table index within 0 to 15, and every character gets the
					// same mask, so applying Decode twice with one key restores the input.
					chars[index] = (char)(chars[index] ^ (keyBytes[key & 15] | key));
				}
				return new string(chars);
			}
		}

		private delegate string ResourceNameProvider();
	}
}
