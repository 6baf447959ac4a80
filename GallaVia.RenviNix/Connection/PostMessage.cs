namespace GallaVia.RenviNix.Connection
{
	using GallaVia.RenviNix.Exceptions;
	using GallaVia.RenviNix.Model;
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Xml.Linq;

	/// <summary>
	/// Classe responsável pela comunicação com o webservice de POST mensagens.
	/// </summary>
	public class PostMessage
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
		/// Caminho do serviço de POST Mensagens
		/// </summary>
		private const string PATH = "msg/post/";
		#endregion

		#region Métodos Públicos

		/// <summary>
		/// Método responsável por chamar o webservice de POST mensagem
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="idPersonTo">ID do usuário para quem a mensagem será enviada</param>
		/// <param name="message">Mensagem a ser enviada. Tamanho máximo de caracteres é 255</param>
		/// <param name="contactType">Tipo do contato</param>
		/// <param name="isPrivate">Informa se o chat será privado ou não</param>
		/// <param name="chatRoomId">Id da sala/conversa. Informar apenas em vendo para o mobile</param>
		/// <returns>Resultado da operação</returns>
		public static Message Post(Security security, ulong idPersonTo, string message, ContactType contactType, bool isPrivate = false, int chatRoomId = 0)
		{
			// Undefined is rejected because com_type must name a real channel. The length of 255
			// is not checked here.
			if (idPersonTo <= 0 || string.IsNullOrWhiteSpace(message) || contactType == ContactType.Undefined)
				throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(Url) as HttpWebRequest;

			try
			{
				UTF8Encoding encoding = new UTF8Encoding();

				// Cabeçalho do POST
				StringBuilder postData = new StringBuilder(security.ToHttpParameter());
				postData.AppendFormat("&person_to={0}", idPersonTo);
				// The message is escaped so "&", "=" or spaces in the text cannot break the form
				// fields.
				postData.AppendFormat("&message={0}", Uri.EscapeDataString(message));
				// The enum is sent as its number, not its name.
				postData.AppendFormat("&com_type={0}", (int)contactType);

				if (isPrivate)
					postData.AppendFormat("&private={0}", "y");

				if (chatRoomId > 0)
					postData.AppendFormat("&chat_room_id={0}", chatRoomId);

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
				Message result;
				using (var response = httpWebRequest.GetResponse())
					result = Read(response.GetResponseStream());

				// The reply only carries the id and send time, so the rest of the Message is
				// filled from the call's own arguments.
				result.Text = message;
				result.From = security.PersonId;
				result.To = idPersonTo;
				// SentDate copies the server's time rather than the local clock.
				result.SentDate = result.CreatedDate;
				result.Private = isPrivate;
				return result;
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
		private static Message Read(Stream stream)
		{
			XDocument xDocument = XDocument.Load(stream);

			// Checando se houve algum erro
			var errorElement = xDocument.Elements("user").Select(xml => xml.Element("error")).First();
			if (errorElement != null)
			{
				string erroDescription = errorElement.Value;
				// A refusal by the recipient maps to its own exception type so callers can tell it
				// from other errors.
				if (erroDescription.ToLower().Contains("the recipient does not accept msgs from the sender"))
				{
					throw new PostMessageException();
				}

				throw new Exception(errorElement.Value);
			}

			// tratando o retorno, no caso verifica chat_id
			var chatElements = from chat in xDocument.Elements("user").Elements("chat")
							   select new Message(Utilitys.XmlValueConverter.ToULong(chat.Element("chat_id").Value), Utilitys.XmlValueConverter.ToDateTimeFromUnixTime(chat.Element("sent_unix").Value));

			// The first chat element is used; with none First throws.
			return chatElements.First();
		}
		#endregion
	}
}
