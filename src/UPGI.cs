using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Configuration;

// this class will connect to the UPG
// using https to send form encoded transaction requests
namespace DALVEREX.Utilities.UPGI
{
	public class UpgiClient
	{
		private String m_url;
		private int m_Timeout=30000;//set default 30000ms

		public UpgiClient()
		{
			//find URL to use
			m_url = ConfigurationSettings.AppSettings["TransactionURL"];
			// An empty setting also falls back to the default URL.
			if(m_url==null || m_url.Length==0) 
			{
				m_url = "https://transactions.payments.example/servlet/com.gateway.aai.Aai";
			}
		}

		/// <summary>
		/// The standard fields are written into the caller's table. Every value must be a string,
		/// or the cast when encoding throws.
		/// </summary>
		public Hashtable ProcessTransaction(Hashtable input) 
		{
			Stream s = null;
			WebResponse resp = null;
			try 
			{
				// add standard fields to request
				input["target_app"] = "WebCharge_v5.06";
				input["upg_auth"] = "UPG_AUTH_PLACEHOLDER";
				input["response_fmt"] = "delimited";
				input["response_mode"] = "simple";
				// These three delimiter settings must match what urlDecodeFields parses: fields
				// split by "|", name and value split by "=".
				input["delimited_fmt_field_delimiter"] = "=";
				input["delimited_fmt_include_fields"] = "true";
				input["delimited_fmt_value_delimiter"] = "|";

				//Create a new web request
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(m_url);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.UserAgent = "DALVEREXPaymentService";
				request.AllowAutoRedirect = true;
				request.Timeout = m_Timeout;
				request.KeepAlive = false; // turn of keepalive in case of socket close

				//This code forces the HttpWebRequest object to be version 1.0
				request.ProtocolVersion = HttpVersion.Version10;

				//Encode the parameters into a POST string
				string postString = "";
				// Hashtable order is not defined, so parameter order varies. A trailing "&" is
				// always left.
				foreach(string key in input.Keys) 
				{
					string value = (string)input[key];
					postString +=
						HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value) + "&";
				}
				request.ContentLength = postString.Length;

				//Encode the string to be posted into a byte array
				byte[] PostData = System.Text.Encoding.UTF8.GetBytes(postString);

				//Write the POST byte array to the Request Stream
				s = request.GetRequestStream();
				s.Write(PostData, 0, PostData.Length);
				s.Close();
				// Cleared so the finally block closes only the response stream.
				s = null;

				//Get the Response from the Web Request and read its stream
				resp = request.GetResponse();
				s = resp.GetResponseStream();
				byte[] buffer = new byte[1000];

				StringBuilder sb = new StringBuilder();

				//Read all the data from the web response
				int bytesRead;
				while ((bytesRead = s.Read(buffer, 0, buffer.Length))>0) 
				{
					sb.Append(System.Text.Encoding.UTF8.GetString(buffer,0,bytesRead));
				}

				// parse returned response and get fields as Hashtable
				return urlDecodeFields(sb.ToString(),true);
			}
			finally
			{
				if(s!=null) s.Close();
				if(resp!=null) resp.Close();
			}
		}

		private static Hashtable urlDecodeFields(String encoded, bool lowercase) 
		{
			Hashtable fields = new Hashtable();

			try 
			{
				String param_name;
				String param_value;

				int i = 0;
				// A leading "|" is skipped, so "|a=1|b=2" gives a=1 and b=2.
				if (encoded.IndexOf("|") == 0) i = 1;
				int j = encoded.IndexOf("|", i);
				if (j == -1) j = encoded.Length;
				while(i < encoded.Length) 
				{
					int k = encoded.IndexOf("=", i);

					param_name = encoded.Substring(i, (k - i));
					param_name = HttpUtility.UrlDecode(param_name);
					// Callers must look up response fields by their lowercase names.
					if (lowercase == true) param_name = param_name.ToLower();
			
					if (k + 1 > encoded.Length) 
					{
						param_value = "";
					} 
					else 
					{
						param_value = encoded.Substring(k + 1, (j - (k + 1)));
						param_value = HttpUtility.UrlDecode(param_value);
					}
				
					// A duplicate name makes Add throw, and so does a segment without "=". The
					// empty catch then returns only the fields parsed so far.
					fields.Add(param_name, param_value);
			
					i = j + 1;//skip over |
					j = encoded.IndexOf("|", i);
					if (j == -1) j = encoded.Length;
				}
			} catch {}

			return fields;
		}

	}//end class
}//end namespace
