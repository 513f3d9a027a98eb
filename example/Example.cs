using System;
using System.Collections;
using DALVEREX.Utilities.UPGI;

// posts its name=value arguments as a transaction and prints the answer
public class Example
{
	static void Main(String[] args)
	{
		Hashtable input = new Hashtable();
		foreach(String arg in args)
		{
			// Splits at the first '=', so a value may itself contain '='. An argument without '='
			// throws.
			int i = arg.IndexOf('=');
			// If a name is repeated, the last value wins.
			input[arg.Substring(0, i)] = arg.Substring(i + 1);
		}
		Hashtable fields = new UpgiClient().ProcessTransaction(input);
		foreach(DictionaryEntry field in fields)
		{
			Console.WriteLine(field.Key + "=" + field.Value);
		}
	}
}
