namespace GallaVia.RenviNix.Connection
{
	using GallaVia.RenviNix.Model;
	using GallaVia.RenviNix.Utilitys;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Xml.Linq;

	/// <summary>
	/// Classe responsável pela comunicação com o webservice de configuração de CONVERSA como privada.
	/// </summary>
	public class SetPrivateMessage
	{
		#region Propriedades

		/// <summary>
		/// Propriedade responsável por retornar a URL do webservice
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
		/// Caminho do serviço de configuração de CONVERSA como privada
		/// </summary>
		private const string PATH = "msg/private/";
		#endregion

		#region Métodos Públicos

		/// <summary>
		/// Método responsável por chamar o webservice que configura CONVERSA como privada
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="messages">Mensagens que lete terão o Private informado como true</param>
		/// <param name="isPrivate">Informar se a mensagem será ou não oculta. TRUE mensagem será oculta</param>
		/// <returns>Resultado da operação</returns>
		public static bool SetPrivate(Security security, List<Message> messages, bool isPrivate = true)
		{
			// An empty list is rejected here because it would yield an empty id string.
			if (messages == null || messages.Count == 0)
				throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

			try
			{
				ulong idPersonTo = 0;
				ulong idPersonFrom = 0;
				StringBuilder ids = new StringBuilder();

				// All messages must belong to one conversation: only the first message's To and
				// From are sent. Ids are joined by commas, e.g. 1234, 1236 and 1238 become
				// "1234,1236,1238".
				for (int i = 0; i < messages.Count(); i++)
				{
					if (i == 0)
					{
						// como as mensagens são de uma mesma conversa, basta pegar o to e from da primeira
						idPersonTo = messages[i].To;
						idPersonFrom = messages[i].From;

						ids.AppendFormat("{0}", messages[i].Id);
					} 
					else
					{
						ids.AppendFormat(",{0}", messages[i].Id);
					}
				}

				// The private overload checks again that both person ids are nonzero.
				return SetPrivate(security, idPersonTo, idPersonFrom, ids.ToString(), isPrivate);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Método responsável por chamar o webservice que configura CONVERSA como privada
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="idPersonTo">ID do usuário para quem a mensagem será enviada (Message.To)</param>
		/// <param name="idPersonFrom">ID do usuário que recebeu a mensagem (Message.From)</param>
		/// <param name="chatIds">Ids das mensagens que lete terão o Private informado como true</param>
		/// <param name="isPrivate">Informar se a mensagem será ou não oculta. TRUE mensagem será oculta</param>
		/// <returns>Resultado da operação</returns>
		private static bool SetPrivate(Security security, ulong idPersonTo, ulong idPersonFrom, string chatIds, bool isPrivate = true)
		{
			// ulong cannot be negative, so these checks only reject zero.
			if (idPersonTo <= 0 || idPersonFrom <= 0 || string.IsNullOrWhiteSpace(chatIds))
				throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(Url) as HttpWebRequest;

			try
			{
				UTF8Encoding encoding = new UTF8Encoding();

				// Cabeçalho do POST
				StringBuilder postData = new StringBuilder(security.ToHttpParameter());
				postData.AppendFormat("&person_to={0}", idPersonTo);
				postData.AppendFormat("&person_from={0}", idPersonFrom);
				// chatIds is sent unescaped; the comma list passes as is in a form body.
				postData.AppendFormat("&chat_id={0}", chatIds);
				postData.AppendFormat("&private={0}", isPrivate ? "y" : "n");


				// transforma a mensagem em bytes
				var bytes = encoding.GetBytes(postData.ToString());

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
			catch (Exception exception)
			{
				throw exception;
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

			// Checando se houve algum erro
			var errorElement = xDocument.Elements("user").Select(xml => xml.Element("error")).First();
			if (errorElement != null)
				throw new Exception(errorElement.Value);

			return true;
		}
		#endregion
	}
}
