namespace GallaVia.RenviNix.Utilitys
{
	using System;

	/// <summary>
	/// Classe responsável pela conversão de DateTime em UnixDateTime
	/// </summary>
	public static class UnixTimeConverter
	{
		/// <summary>
		/// Converter data em formato Unix (ELE QUER EM SEGUNDOS, ENTAÕ NÓS FAREMOS ISSO)
		/// </summary>
		/// <param name="date">Data a ser convertida</param>
		/// <returns>Data convertida em Unix</returns>
		public static int DateTimeToUnixTime(DateTime date)
		{
			DateTime unixStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Counts whole seconds since 1970 UTC; Convert.ToInt32 rounds and throws
			// OverflowException after 2038-01-19, e.g. 2000-01-01 UTC gives 946684800.
			return Convert.ToInt32((date.ToUniversalTime() - unixStartTime).TotalSeconds);
		}

		/// <summary>
		/// Converter data em formato Unix (ELE QUER EM SEGUNDOS, ENTAÕ NÓS FAREMOS ISSO)
		/// </summary>
		/// <param name="unixTime">Data desejada em formato unix</param>
		/// <returns>Data no formato DateTime</returns>
		public static DateTime UnixTimeToDateTime(int unixTime)
		{
			DateTime unixStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// The result is local time, so converting back goes through ToUniversalTime and
			// returns the same seconds.
			return unixStartTime.AddSeconds(unixTime).ToLocalTime();
		}
	}
}
