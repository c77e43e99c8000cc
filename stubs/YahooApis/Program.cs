// Stand-in for Yahoo GeoPlanet (place search) and Yahoo Weather RSS, both shut down: a local web server
// on 127.0.0.1:5080 (--urls to change) with its own small data file of places and their current weather.
// The phone reaches it as its network proxy, so it reads each request's path and query as Yahoo did.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace YahooApis
{
    public static class Server
    {
        static readonly XNamespace Geo = "http://where.yahooapis.com/v1/schema.rng";
        static readonly XNamespace Yahoo = "http://yahooapis.com/v1/base.rng";
        static readonly XNamespace YWeather = "http://xml.weather.yahoo.com/ns/rss/1.0";

        // woeid, name, country, admin1, condition text, code, temperature in °F
        static readonly string[][] Places = new StreamReader(typeof(Server).Assembly.GetManifestResourceStream("places.txt")).ReadToEnd()
            .Split('\n').Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|')).ToArray();

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Run(async context =>
            {
                var request = context.Request;
                var search = Regex.Match(request.Path.Value, @"^/v1/places\.q\((.*)\);count=(\d+)$");
                XElement answer;
                if (search.Success && string.IsNullOrEmpty(request.Query["appid"]))
                {
                    context.Response.StatusCode = 401;
                    answer = new XElement(Yahoo + "error", new XAttribute(XNamespace.Xmlns + "yahoo", Yahoo),
                        new XElement(Yahoo + "description", "Please provide valid credentials"));
                }
                else if (search.Success)
                    answer = Search(search.Groups[1].Value, int.Parse(search.Groups[2].Value));
                else if (request.Path == "/forecastrss")
                    answer = Forecast(request.Query["w"], request.Query["u"]);
                else
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(answer.ToString());
            });
            return app;
        }

        // GeoPlanet's places.q(QUERY): a name, or name prefix where QUERY ends in *
        static XElement Search(string query, int count)
        {
            var prefix = query.EndsWith("*");
            var name = query.TrimEnd('*');
            var found = Places.Where(p => prefix ? p[1].StartsWith(name, StringComparison.OrdinalIgnoreCase) : p[1].Equals(name, StringComparison.OrdinalIgnoreCase)).Take(count);
            return new XElement(Geo + "places", found.Select(p => new XElement(Geo + "place",
                new XElement(Geo + "woeid", p[0]), new XElement(Geo + "name", p[1]), new XElement(Geo + "country", p[2]), new XElement(Geo + "admin1", p[3]))));
        }

        // Weather RSS for a woeid, in f or c; an unknown woeid answers "City not found" with no condition
        static XElement Forecast(string woeid, string unit)
        {
            var place = Places.FirstOrDefault(p => p[0] == woeid);
            var now = DateTime.UtcNow;
            var date = now.ToString("ddd, d MMM yyyy h:mm ", CultureInfo.InvariantCulture) + (now.Hour < 12 ? "am" : "pm") + " GMT";
            var item = new XElement("item", new XElement("title", "City not found"));
            if (place != null)
            {
                var temperature = int.Parse(place[6]);
                if (unit == "c")
                    temperature = (int)Math.Round((temperature - 32) * 5 / 9.0);
                item = new XElement("item",
                    new XElement("title", "Conditions for " + place[1] + ", " + place[2] + " at " + date),
                    new XElement("pubDate", date),
                    new XElement(YWeather + "condition", new XAttribute("text", place[4]), new XAttribute("code", place[5]),
                        new XAttribute("temp", temperature), new XAttribute("date", date)));
            }
            return new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "yweather", YWeather),
                new XElement("channel", new XElement("title", "Yahoo! Weather"), item));
        }
    }
}
