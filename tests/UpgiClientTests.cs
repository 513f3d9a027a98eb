/*
 * Runs UpgiClient.ProcessTransaction three times in order against the same local prefix: first
 * through the UpgGateway stub, which echoes each posted field and adds status=declined, then
 * through a one-shot listener whose answer contains braces, and last with nothing listening, so
 * each step relies on the previous listener being stopped.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DALVEREX.Utilities.UPGI;
using Xunit;

public class UpgiClientTests
{
	[Fact]
	public void ProcessTransactionPostsFieldsAndReturnsTheAnswer()
	{
		// the test host does not read this project's App.config
		AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(UpgiClientTests).Assembly.Location + ".config");
		HttpListener gateway = UpgGateway.Start("http://127.0.0.1:8097/");
		Hashtable input = new Hashtable();
		input["amount"] = "12.50";
		input["Card_Name"] = "Ann & Bo|x";
		input["memo"] = "";

		Hashtable fields = new UpgiClient().ProcessTransaction(input);
		// Stopping here frees the prefix so the raw listener below can take it.
		gateway.Stop();

		Assert.Equal("12.50", fields["amount"]);
		// The answer key comes back in lower case, and the '&' and '|' survive the round trip.
		Assert.Equal("Ann & Bo|x", fields["card_name"]);
		Assert.Equal("", fields["memo"]);
		// These fields were not in the input, so the client added them to the post.
		Assert.Equal("WebCharge_v5.06", fields["target_app"]);
		Assert.Equal("delimited", fields["response_fmt"]);
		Assert.Equal("declined", fields["status"]);
		// The stub skips the nameless field from the client's trailing '&'.
		Assert.False(fields.ContainsKey(""));

		// a brace in the answer is text, not a format item
		HttpListener raw = new HttpListener();
		raw.Prefixes.Add("http://127.0.0.1:8097/");
		raw.Start();
		Task.Run(() =>
		{
			// Only one request is answered.
			HttpListenerContext context = raw.GetContext();
			byte[] answer = Encoding.UTF8.GetBytes("note={x}");
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		});
		Assert.Equal("{x}", new UpgiClient().ProcessTransaction(new Hashtable())["note"]);
		raw.Stop();

		// with the gateway stopped, the post fails
		Assert.Throws<WebException>(() => new UpgiClient().ProcessTransaction(new Hashtable()));
	}
}
