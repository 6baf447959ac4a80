namespace GallaVia.RenviNix.Connection
{
	using System;
	using System.IO;
	using System.Net;

	/// <summary>
	/// Classe responsável pelo download de arquivos das mensagens.
	/// </summary>
	public class FileDownloader
	{
		/// <summary>
		/// Fazer o download do arquivo das mensagens
		/// </summary>
		/// <param name="fileUrl">URL do arquivo</param>
		/// <param name="destinationPath">Caminho de destino do arquivo a(s) ser(em) gravados</param>
		public static void Download(string fileUrl, string destinationPath)
		{
			// destinationPath is not checked; an invalid or null path fails at File.Open after the
			// request has been sent.
			if (string.IsNullOrWhiteSpace(fileUrl))
				throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(fileUrl ) as HttpWebRequest;

			try
			{
				//criar o cabeçalho
				httpWebRequest.Method = "GET";
				httpWebRequest.ServicePoint.Expect100Continue = false;
				// Ten times the other services' timeout, for large files; this limit applies to
				// getting the response and not to the read loop.
				httpWebRequest.Timeout = 1000000;

				using (var response = httpWebRequest.GetResponse())
				using (var responseStream = response.GetResponseStream())
				// cria o arquivo de destino
				using (Stream destinationStream = File.Open(destinationPath, FileMode.Create))
				{
					// Copies 256 bytes at a time until Read returns 0, which marks the end of the
					// stream.
					int bufferSize = 256;
					byte[] buffer = new byte[bufferSize];

					int readCount = responseStream.Read(buffer, 0, bufferSize);
					while (readCount > 0)
					{
						destinationStream.Write(buffer, 0, readCount);

						readCount = responseStream.Read(buffer, 0, bufferSize);
					}
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
			finally
			{
				httpWebRequest = null;
			}
		}
	}
}
