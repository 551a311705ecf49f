/*
 * Computes a 64-bit xxHash over a sequence of strings as UTF-8. A separator byte follows each
 * part, so ("ab","c") and ("a","bc") hash differently.
 */
using K4os.Hash.xxHash;
using System.Text;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public static class ScriptHash
	{
		private static readonly byte[] Separator =
			Encoding.UTF8.GetBytes("\x1F"); // non-printable unit separator

		public static ulong ComputeHash(params string[] parts)
		{
			// No parts at all yields 0 instead of the digest of empty input.
			if (parts == null || parts.Length == 0)
				return 0;

			var enc = Encoding.UTF8;
			var hasher = new XXH64();

			foreach (var part in parts)
			{
				// Null and empty parts are skipped entirely, so ("a", null, "b") hashes the same
				// as ("a", "b").
				if (string.IsNullOrEmpty(part))
					continue;

				var bytes = enc.GetBytes(part);
				hasher.Update(bytes);
				hasher.Update(Separator);
			}

			return hasher.Digest();
		}
	}
}
