// stand-in for the UPG payment gateway, not the real service:
// it echoes each posted field in the delimited format the form asks for
// and declines every charge
using System;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;

public class UpgGateway
{
	static void Main(String[] args)
	{
		Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8099/");
		Thread.Sleep(Timeout.Infinite);
	}

	// starts listening on the prefix and answers in the background until stopped
	public static HttpListener Start(String prefix)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		Thread thread = new Thread(() => Serve(listener));
		thread.IsBackground = true;
		thread.Start();
		return listener;
	}

	private static void Serve(HttpListener listener)
	{
		while(true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch(HttpListenerException)
			{
				return; // stopped
			}
			String body = new StreamReader(context.Request.InputStream).ReadToEnd();
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			form["status"] = "declined";

			StringBuilder sb = new StringBuilder();
			foreach(String key in form.AllKeys)
			{
				// the client's trailing '&' gives a field without a name
				if(key == null) continue;
				if(sb.Length > 0) sb.Append(form["delimited_fmt_value_delimiter"]);
				sb.Append(HttpUtility.UrlEncode(key) + form["delimited_fmt_field_delimiter"] + HttpUtility.UrlEncode(form[key]));
			}
			byte[] answer = Encoding.UTF8.GetBytes(sb.ToString());
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
	}
}
