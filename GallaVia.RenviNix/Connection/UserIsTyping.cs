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
	/// Classe responsável pela comunicação com o webservice para informar que o usuário está digitando.
	/// </summary>
	public class UserIsTyping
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
		/// Caminho do serviço de digitação
		/// </summary>
		private const string PATH = "msg/typing/";
		#endregion

		#region Métodos Públicos


		/// <summary>
		/// Método responsável por informar que o usuário está digitando
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="idPersonTo">ID do usuário para quem a mensagem será enviada</param>
		/// <param name="lastChatId">	
		/// O último Message.Id enviado da conversa. Problemas podem acorrer durante a digitação, caso esta propriedade não seja corretamente tratada.
		/// Exemplo: A conversa começou com os IDs: 1234,1236,1238 (sendo 1236 enviado por mim - extendeded)
		/// O Sr [EU] está digitando uma resposta para o ID 1238, vc passa para o parametro chat_id o ID 1236. Caso eu tenha enviado mais uma mensagem [NOVA] um ID X será disponível para chat_id = X.
		/// </param>
		/// <param name="delete">Informa se a digitação foi terminada</param>
		/// <param name="chatRoomId">Id da sala/conversa. Informar apenas em vendo para o mobile</param>
		/// <param name="siteTo">Site do pessoa/usuário</param>
		/// <returns>Resultado da operação</returns>
		public static bool IsTyping(Security security, ulong idPersonTo, ulong lastChatId, bool delete = false, int chatRoomId = 0, int siteTo = 0)
		{
			// idPersonTo is unsigned, so "<= 0" only catches zero. security is not checked and a
			// null one fails at ToHttpParameter.
			if (idPersonTo <= 0 || lastChatId == 0)
				throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(Url) as HttpWebRequest;

			try
			{
				UTF8Encoding encoding = new UTF8Encoding();

				// Cabeçalho do POST
				StringBuilder postData = new StringBuilder(security.ToHttpParameter());
				postData.AppendFormat("&person_to={0}", idPersonTo);
				// last_chat_id is always sent; see the parameter notes for which message id it
				// must be.
				postData.AppendFormat("&last_chat_id={0}", lastChatId);

				// delete=y tells the server the typing has ended; otherwise the flag is omitted.
				if (delete)
					postData.Append("&delete=y");

				// Room and site ids are sent only when positive; zero or negative leaves them out.
				if (chatRoomId > 0)
					postData.AppendFormat("&chat_room_id={0}", chatRoomId);

				if (siteTo > 0)
					postData.AppendFormat("&site_to={0}", siteTo);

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
			// Any error element throws with its text as the message.
			if (errorElement != null)
				throw new Exception(errorElement.Value);

			// Never returns false; failure always surfaces as an exception.
			return true;
		}
		#endregion
	}
}
