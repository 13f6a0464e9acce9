// Stand-in for the JalreVel ad server, not the service: ads from ads.json and img/, on 127.0.0.1 at
// the port given, as an HTTP proxy for http://jalrevel.example.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class AdServer
{
	public static WebApplication start( int _port )
	{
		string 			dir 	= AppContext.BaseDirectory;
		JsonNode 		ads 	= JsonNode.Parse( File.ReadAllText( Path.Combine( dir, "ads.json" ) ) );
		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.AddFilter( "Microsoft.AspNetCore", LogLevel.Warning );
		WebApplication 	app 	= builder.Build();

		app.Urls.Add( "http://127.0.0.1:" + _port );

		// the ad kept for the app, or an empty answer
		app.MapGet( "/api/show", ( string app_id, string v, string domain ) =>
		{
			Console.WriteLine( "show: app_id=" + app_id + " v=" + v + " domain=" + domain );
			return ads[app_id]?.ToJsonString() ?? string.Empty;
		} );

		app.MapGet( "/img/{name}", ( string name ) =>
		{
			string file = Path.Combine( dir, "img", Path.GetFileName( name ) );
			return File.Exists( file ) ? Results.File( file, "image/png" ) : Results.NotFound();
		} );

		app.Start();
		return app;
	}

	static void Main( string[] _args )
	{
		start( int.Parse( _args[0] ) ).WaitForShutdown();
	}
}
