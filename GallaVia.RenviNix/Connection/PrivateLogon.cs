namespace GallaVia.RenviNix.Connection
{
	using GallaVia.RenviNix.Model;
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Xml.Linq;

	/// <summary>
	/// Classe responsável pela comunicação com o webservice de autenticação ou integração de CONVERSAS PRIVADAS.
	/// </summary>
	public class PrivateLogon
	{
		#region Propriedades

		/// <summary>
		/// Propriedade responsável por retornar a URL de autenticação/integração de CONVERSAS PRIVADAS
		/// </summary>
		private static Uri Url
		{
			get
			{
				return new Uri(
					string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
			}
		}
		#endregion

		#region Constantes
		/// <summary>
		/// Host do serviço
		/// </summary>
		private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.com/";
		/// <summary>
		/// Caminho do serviço de autenticação de CONVERSAS PRIVADAS
		/// </summary>
		private const string PATH = "user/private/login/";
		#endregion

		#region Métodos Públicos

		/// <summary>
		/// Método responsável por chamar o webservice de autenticação ou integração de CONVERSAS PRIVADAS
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="password">Senha do usuário, caso seja a primeira vez que ele possuir mensagens privadas, esta será sua nova senha. Caso contrário, será feita a autenticação</param>
		/// <returns>Resultado da operação</returns>
		public static bool Authenticate(Security security, string password)
		{
			// The password is escaped below because it is free text and could hold "&" or "=".
			if (security == null || string.IsNullOrWhiteSpace(password))
				throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(Url) as HttpWebRequest;

			try
			{
				UTF8Encoding encoding = new UTF8Encoding();

				// Cabeçalho do POST
				string postData = string.Format("{0}&password={1}", security.ToHttpParameter(), Uri.EscapeDataString(password));
				
				// transforma a mensagem em bytes
				var bytes = encoding.GetBytes(postData);

				// Rodapé do POST
				httpWebRequest.Method = "POST";
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.Timeout = 100000;
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				httpWebRequest.ContentLength = bytes.Length;

				// HttpWebRequest requisita o Stream
				using (var stream = httpWebRequest.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);

				// HttpWebRequest recupera o stream
				using (var response = httpWebRequest.GetResponse())
					return Read(response.GetResponseStream());
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				httpWebRequest = null;
			}
		}

		/// <summary>
		/// Ler a resposta do serviço
		/// </summary>
		/// <param name="stream">Stream com a resposta</param>
		/// <returns></returns>
		private static bool Read(Stream stream)
		{
			XDocument xDocument = XDocument.Load(stream);

			// Verificando se houve algum erro
			var errorElement = xDocument.Elements("user").Select(xml => xml.Element("error")).First();
			if (errorElement != null)
			{
				string errorDescription = errorElement.Value;
				// A "bad password" error, in any case, means a password already exists and this
				// one was wrong; it returns false instead of throwing so the host can ask again.
				if (errorDescription.ToLower().Contains("bad password"))
				{
					// Senha já existente e errada. Ativar evento de solicitação da senha à aplicação host
					return false;
				} 

				throw new Exception(errorDescription);
			}

			// Retorna se a autenticação foi realizada com sucesso
			var passwordAccepted = xDocument.Elements("user").Select(xml => Utilitys.XmlValueConverter.ToBool(xml.Element("private_password_accepted").Value));
			return passwordAccepted.First();
		}
		#endregion
	}
}
