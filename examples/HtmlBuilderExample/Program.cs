/*
 * Renders the XHTML template in the first argument, with name=value arguments as string variables,
 * and prints the page. It then prints the page again, converted to plain text through the same
 * converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using SeldeTec.HtmlBuilder;
using SeldeTec.HtmlBuilder.Conversion;

namespace HtmlBuilderExample
{
	/// <summary>
	/// Renders a template with string variables given as name=value, then prints its plain text.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Each pair becomes a string variable of the same name.
		/// </summary>
		sealed class VariableResolver : Resolver
		{
			public VariableResolver( Dictionary<string, string> variables )
			{
				foreach( KeyValuePair<string, string> pair in variables )
					AddVariableResolver( new SingleVariableResolver( pair.Key, pair.Value ) );
				// The whole list, for an iterator tag.
				AddVariableResolver( new SingleVariableResolver( "variables", variables ) );
			}
		}

		public static int Main( string[] args )
		{
			if( args.Length == 0 )
			{
				Console.Error.WriteLine( "usage: HtmlBuilderExample <template.xhtml> [name=value ...]" );
				return 1;
			}
			Dictionary<string, string> variables = new Dictionary<string, string>();
			for( int i = 1; i < args.Length; i++ )
			{
				int equals = args[ i ].IndexOf( '=' );
				// A missing '=' or an empty name is rejected. The value is split at the first '=',
				// so "a=b=c" gives a the value "b=c". A repeated name keeps its last value.
				if( equals <= 0 )
				{
					Console.Error.WriteLine( "not name=value: " + args[ i ] );
					return 1;
				}
				variables[ args[ i ].Substring( 0, equals ) ] = args[ i ].Substring( equals + 1 );
			}

			XHtmlConverter converter = new XHtmlConverter();
			string page;
			try
			{
				page = new Builder( File.ReadAllText( args[ 0 ] ), new VariableResolver( variables ), converter ).Build();
			}
			catch( Exception e ) when( e is InvalidOperationException || e is XmlException || e is IOException || e is EvaluatorException )
			{
				Console.WriteLine( "{0}: {1}: {2}", args[ 0 ], e.GetType().Name, e.Message );
				return 1;
			}
			Console.WriteLine( page );
			Console.WriteLine( "--- plain text ---" );
			// PlainTextConverter wraps the converter that was used to build the page.
			Console.WriteLine( new PlainTextConverter( converter ).Apply( page ) );
			return 0;
		}
	}
}
