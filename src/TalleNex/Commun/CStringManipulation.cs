using System;
using System.Text;

namespace TalleNex.Commun
{
	public static class CStringManipulation
	{
		/// <summary>
		/// Décode un texte Base64 en UTF-8 ; "" donne "".
		/// </summary>
		public static string Base64Decode(string in_base64)
		{
			if (string.IsNullOrEmpty(in_base64))
			{
				return "";
			}
			return Encoding.UTF8.GetString(Convert.FromBase64String(in_base64));
		}

		public static string dateTimeToString()
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
