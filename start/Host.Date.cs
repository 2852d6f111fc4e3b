// The start, for the shop and ads: the date the game asks web servers for (AdsManager). Runs are offline: the request goes
// to DOTS_TIME. Unset, it points at a closed local port (no date, as offline), as it does when DOTS_DATE is no date;
// DOTS_DATE (e.g. 2024-05-07) starts a responder on 127.0.0.1 that answers with that date, as a web server's Date header does.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

public static partial class Host
{
	/// <summary>
	/// ModuleInitializer runs once as the assembly loads, before any game code reads DOTS_TIME.
	/// </summary>
	[ModuleInitializer]
	internal static void Offline()
	{
		DateTime date;
		// A DOTS_TIME that is already set is left as it is.
		if (Environment.GetEnvironmentVariable("DOTS_TIME") == null)
			Environment.SetEnvironmentVariable("DOTS_TIME", !DateTime.TryParse(Environment.GetEnvironmentVariable("DOTS_DATE"), out date) ? "http://127.0.0.1:9/" : DateServer(() => date));
	}

	// A web server on 127.0.0.1 that answers every request with the given date in its Date header; returns its address.
	public static string DateServer(Func<DateTime> date)
	{
		// Port 0 makes the system pick a free port; the probe is stopped so that HttpListener can
		// take that port.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		var server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		new Thread(() =>
		{
			while (true)
			{
				var c = server.GetContext();
				try
				{
					// The "r" format is the RFC 1123 form that HTTP Date headers use.
					c.Response.Headers["Date"] = date().ToString("r");
					c.Response.Close();
				}
				catch (Exception)
				{
					// A failed response is aborted, and the loop goes on serving.
					c.Response.Abort();
				}
			}
		}) { IsBackground = true }.Start();
		return url;
	}
}
