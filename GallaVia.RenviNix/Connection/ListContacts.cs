namespace GallaVia.RenviNix.Connection
{
	using GallaVia.RenviNix.Model;
	using GallaVia.RenviNix.Utilitys;
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Xml.Linq;

	/// <summary>
	/// Classe responsável pela comunicação com o webservice de listagem de CONTATOS.
	/// </summary>
	public class ListContacts
	{
		#region Propriedades

		/// <summary>
		/// Propriedade responsável por retornar a URL do webservice
		/// </summary>
		private static Uri Url
		{
			get
			{
				// Rebuilt on every access, so HOST and PATH must join to an absolute URL; HOST
				// keeps its trailing slash and PATH has none at the start.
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
		/// Caminho do serviço de listagem de CONTATOS
		/// </summary>
		private const string PATH = "user/contact/listallcom/";
		#endregion

		#region Métodos Públicos

		/// <summary>
		/// Método responsável por chamar o webservice de listagem de CONTATOS
		/// </summary>
		/// <param name="security">Parâmetros de autenticação do usuário devidamente preenchidos</param>
		/// <param name="lastSearchDate">Passar a última data de listagem para verificar apenas os contatos alterador</param>
		/// <param name="isBlock">Apenas contatos bloqueados</param>
		/// <param name="isPrivate">Apenas contatos que estão trancados?</param>
		/// <param name="isDelete">Apenas contatos deletados</param>
		/// <param name="canSeeMeOnline">Apenas contatos que ver o meu status online/offline</param>
		/// <param name="personId">Apenas um contato específico com o ID setado</param>
		/// <returns>Resultado da operação. Os contatos propriamente ditos ficam contidos em ListContactsResultInfo.Contacts</returns>
		public static ListContactsResultInfo List(Security security, DateTime lastSearchDate, bool? isBlock = null, bool? isPrivate = null, bool? isDelete = null, bool? canSeeMeOnline = null, ulong personId = 0)
		{
			// Only security is checked; a null HttpWebRequest cast is not, and every optional
			// filter may be omitted.
			if (security == null)
				throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

			HttpWebRequest httpWebRequest = WebRequest.Create(Url) as HttpWebRequest;

			try
			{
				UTF8Encoding encoding = new UTF8Encoding();

				// Cabeçalho do POST
				StringBuilder postData = new StringBuilder();
				// The auth parameters open the body, so every later field starts with "&".
				postData.Append(security.ToHttpParameter());

				// data do último processamento
				if (lastSearchDate != DateTime.MinValue)
					postData.AppendFormat("&since={0}", UnixTimeConverter.DateTimeToUnixTime(lastSearchDate));

				// Each nullable filter is sent only when set, as "y" or "n"; null leaves the
				// server's default in place.
				if (isBlock != null)
					postData.AppendFormat("&block={0}", isBlock.Value ? "y" : "n");

				if (isPrivate != null)
					postData.AppendFormat("&private={0}", isPrivate.Value ? "y" : "n");

				if (isDelete != null)
					postData.AppendFormat("&deleted={0}", isDelete.Value ? "y" : "n");

				if (canSeeMeOnline != null)
					postData.AppendFormat("&can_see_me_online={0}", canSeeMeOnline.Value ? "y" : "n");

				// Zero means no single-contact filter, so a contact with id 0 cannot be asked for.
				if (personId != 0)
					postData.AppendFormat("&contact_person_id={0}", personId);

				// transforma a mensagem em bytes
				var bytes = encoding.GetBytes(postData.ToString());

				// Rodapé do POST
				httpWebRequest.Method = "POST";
				// Turning off Expect: 100-continue sends the body at once instead of waiting for
				// an interim reply.
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.Timeout = 100000;
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";
				// ContentLength counts UTF-8 bytes, not characters, so it must be taken from the
				// encoded array.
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
				// Rethrowing the variable resets the stack trace to this line.
				throw exception;
			}
			finally
			{
				httpWebRequest = null;
			}
		}

		/// <summary>
		/// Ler a resposta da operação de listagem de contatos
		/// </summary>
		/// <param name="stream">stream de dados de resposta da operação</param>
		/// <returns></returns>
		private static ListContactsResultInfo Read(Stream stream)
		{
			XDocument xDocument = XDocument.Load(stream);

			// Checando se houve algum erro
			var errorElement = xDocument.Elements("user").Select(xml => xml.Element("error")).First();
			// "No contacts found" is an expected empty result, not a failure; any other error text
			// is thrown. First throws if the root is not "user".
			if (errorElement != null && errorElement.Value != "No contacts found")
				throw new Exception(errorElement.Value);

			var retorno = new ListContactsResultInfo();

			// Deferred query: elements are parsed when Contacts is enumerated, and a missing
			// contact_person_id, blocked, private or deleted child throws then, not here.
			retorno.Contacts =
				from contactElement in xDocument.Descendants("contacts").Elements("contact")
					select
						new Contact()
						{
							PersonId = XmlValueConverter.ToULong(contactElement.Element("contact_person_id").Value),
							Blocked = XmlValueConverter.ToBool(contactElement.Element("blocked").Value),
							Private = XmlValueConverter.ToBool(contactElement.Element("private").Value),
							Deleted = XmlValueConverter.ToBool(contactElement.Element("deleted").Value),
							ImageUrl = XmlValueConverter.ToString(contactElement.Element("contact_img_url")),
							Name = XmlValueConverter.ToString(contactElement.Element("contact_name")),
							SocialContacts = ReadSocialContacts(contactElement.Element("person_com_types"))
						};

			// Verificando se também foi retornada a data de retorno
			var queryElement = xDocument.Elements("user").Where(xml => xml.HasElements).Select(xml => (string)xml.Element("query_unixtime"));
			// query_unixtime is optional; when absent LastSearch keeps its default, so the caller
			// should not reuse it as the next since value.
			if (queryElement.First() != null)
			{
				retorno.LastSearch = XmlValueConverter.ToDateTimeFromUnixTime(queryElement.First());
			}

			return retorno;
		}

		/// <summary>
		/// Lê os contatos sociais contidos no XML de retorno de listagem de contatos
		/// </summary>
		/// <param name="personComTypesElement"></param>
		/// <returns></returns>
		private static System.Collections.Generic.IEnumerable<SocialContact> ReadSocialContacts(XElement personComTypesElement)
		{
			var result = from personComTypeElement in personComTypesElement.Elements("person_com_type")
						 select new SocialContact()
						 {
							 // com_type must name or number a ContactType member, or Enum.Parse
							 // throws; a missing person_com_types element throws a null reference
							 // here.
							 ComType = (ContactType)Enum.Parse(typeof(ContactType), personComTypeElement.Element("com_type").Value),
							 UserName = XmlValueConverter.ToString(personComTypeElement.Element("username")),
							 ComId = XmlValueConverter.ToString(personComTypeElement.Element("username_id"))
						 };

			// Forçar a execução
			return result.ToList();
		}
		#endregion
	}
}
