/*
 * Turns the embedded JSON configuration into the model of products, environments, services and
 * endpoints. The text is read from an assembly resource and deserialized into the nested *Json
 * classes. A custom converter resolves each service's server entry into one kind of ServerJson: a
 * literal URI, a list, or a reference to addresses held in the settings store. Load then asks each
 * server for its endpoints against the settings. It applies domain rules to endpoints that carry
 * no ignored HTTP codes of their own, and drops services, environments and products left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using Environment = JalviBex.Tools.OneClient.ConnectionChecker.Model.Environment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Configuration
{
    static class LoaderImpl
    {
        /// <summary>
        /// settings may be null. Server kinds that read settings then yield no endpoints, which
        /// leaves only literal URIs.
        /// </summary>
        public static IEnumerable<Product> Load(ConfigurationJson config, ISettings settings)
        {
            // The rules are materialized once and sorted with Domain.CompareTo. A missing
            // domain_rules list leaves rules null, and every endpoint then passes through
            // unchanged.
            var rules = config?.DomainRules?.Select(r => new Tuple<Domain, IEnumerable<ushort>>(new Domain(r.Domain), r.IgnoredHttpCodes)).OrderBy(x => x.Item1).ToArray();
            // The result is lazy: each enumeration builds new Product objects and queries the
            // settings again through EnumEndPoints. Empty levels are filtered from the bottom up.
            // A service whose servers resolve to no endpoints disappears, and so does any
            // environment or product left with nothing.
            return config.Products.Select(p => new Product(p.Name, p.Environments.Select(e => new Environment(e.Name, e.Services.Select(s => new Service(s.Name, s.Server.EnumEndPoints(settings)
                                                                                                                                                        .Select(ep =>
                                                                                                                                                        {
                                                                                                                                                            // An endpoint that has its own ignored codes keeps
                                                                                                                                                            // them; domain rules never merge with them or
                                                                                                                                                            // replace them.
                                                                                                                                                            if (ep.IgnoreHttpCodes.Any())
                                                                                                                                                            {
                                                                                                                                                                return ep;
                                                                                                                                                            }
                                                                                                                                                            // The first rule in sorted order whose domain equals
                                                                                                                                                            // or encloses the host wins. Between nested rules
                                                                                                                                                            // such as "a.b" and "x.a.b", the sort decides which
                                                                                                                                                            // one is chosen.
                                                                                                                                                            var rule = rules?.Where(r => r.Item1.IsParentOf(ep.Uri.Host)).FirstOrDefault();
                                                                                                                                                            if (rule == null)
                                                                                                                                                            {
                                                                                                                                                                return ep;
                                                                                                                                                            }
                                                                                                                                                            // The endpoint is rebuilt with the same URI and
                                                                                                                                                            // certificate flags, and only the ignored codes come
                                                                                                                                                            // from the rule.
                                                                                                                                                            return new EndPoint(ep.Uri, ep.IgnoreServerCertificateErrors, ep.IgnoreClientCertificateErrors, rule.Item2);
                                                                                                                                                        }))
                                                                                                               ).Where(s => s.EndPoints.Length != 0)))
                                           .Where(e => e.Services.Length != 0)))
                                      .Where(p => p.Environments.Length != 0);
        }

        /// <summary>
        /// Root of config.json: the products to check, plus optional per-domain lists of HTTP codes
        /// to ignore.
        /// </summary>
        public class ConfigurationJson
        {
            [JsonProperty("products")]
            public IEnumerable<ProductJson> Products { get; set; }
            [JsonProperty("domain_rules")]
            public IEnumerable<DomainRulesJson> DomainRules { get; set; }
        }

        public class ProductJson
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("environments")]
            public IEnumerable<EnvironmentJson> Environments { get; set; }
        }

        public class EnvironmentJson
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("services")]
            public IEnumerable<ServiceJson> Services { get; set; }
        }

        public class ServiceJson
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            /// <summary>
            /// The converter accepts a string, an array or an object here, so the JSON shape of
            /// this property decides the ServerJson kind.
            /// </summary>
            [JsonProperty("server")]
            [JsonConverter(typeof(ServerJson.Converter))]
            public ServerJson Server { get; set; }
        }

        /// <summary>
        /// Each subclass except UriStrings copies the three shared options onto the endpoints it
        /// yields. UriStrings delegates to its children, which carry their own options.
        /// </summary>
        public abstract class ServerJson
        {
            public abstract IEnumerable<EndPoint> EnumEndPoints(ISettings settings);

            [JsonProperty("ignore_server_certificate_errors")]
            public bool IgnoreServerCertificateErrors { get; set; }
            
            [JsonProperty("ignore_client_certificate_errors")]
            public bool IgnoreClientCertificateErrors { get; set; }
            [JsonProperty("ignore_http_codes")]
            public IEnumerable<ushort> IgnoreHttpCodes { get; set; }

            /// <summary>
            /// Yields exactly one endpoint. new Uri throws on malformed text, and because this is
            /// an iterator that happens during enumeration in Load, not during parsing.
            /// </summary>
            public class UriString : ServerJson
            {
                [JsonProperty("uri")]
                public string Value { get; set; }
                public override IEnumerable<EndPoint> EnumEndPoints(ISettings settings)
                {
                    yield return new EndPoint(new Uri(this.Value), this.IgnoreServerCertificateErrors, this.IgnoreClientCertificateErrors, this.IgnoreHttpCodes);
                }
            }

            public class UriStrings : ServerJson
            {
                /// <summary>
                /// Filled only by Converter from a JSON array, so it has no JsonProperty name, and
                /// its own option properties stay unset.
                /// </summary>
                public ServerJson[] Values { get; set; }
                public override IEnumerable<EndPoint> EnumEndPoints(ISettings settings) => this.Values.SelectMany(v => v.EnumEndPoints(settings));
            }

            public class CosmosAddressJson : ServerJson
            {
                [JsonProperty("cosmos_address")]
                public string CosmosAddress { get; set; }
                [JsonProperty("path")]
                public string Path { get; set; }
                /// <summary>
                /// Looks up one host-and-ports record under the key named by cosmos_address. A null
                /// settings object or a missing key yields no endpoints. A record with both ports
                /// set yields an http and an https endpoint for the same path.
                /// </summary>
                public override IEnumerable<EndPoint> EnumEndPoints(ISettings settings)
                {
                    if (settings?.TryGetValue<AddressJson>(this.CosmosAddress, out var json) == true)
                    {
                        return TryCreateUris(json.Host, json.Port, json.SslPort, this.Path)
                            .Select(u => new EndPoint(u, this.IgnoreServerCertificateErrors, this.IgnoreClientCertificateErrors, this.IgnoreHttpCodes));
                    }
                    return Enumerable.Empty<EndPoint>();
                }
            }

            public class CosmosAddressesJson : ServerJson
            {
                [JsonProperty("cosmos_addresses")]
                public string CosmosAddresses { get; set; }
                [JsonProperty("path")]
                public string Path { get; set; }
                public override IEnumerable<EndPoint> EnumEndPoints(ISettings settings)
                {
                    // Works like CosmosAddressJson, except that the key holds a list of records,
                    // and the endpoints of all records are concatenated in list order.
                    if (settings?.TryGetValue<IEnumerable<AddressJson>>(this.CosmosAddresses, out var json) == true)
                    {
                        return json.SelectMany(json => TryCreateUris(json.Host, json.Port, json.SslPort, this.Path))
                            .Select(u => new EndPoint(u, this.IgnoreServerCertificateErrors, this.IgnoreClientCertificateErrors, this.IgnoreHttpCodes));
                    }
                    return Enumerable.Empty<EndPoint>();
                }
            }

            public class CosmosServersJson : ServerJson
            {
                [JsonProperty("cosmos_servers")]
                public string CosmosServers { get; set; }
                [JsonProperty("cosmos_condition")]
                public string CosmosCondition { get; set; }
                [JsonProperty("cosmos_servers_separator")]
                public string CosmosServersSeparator { get; set; }
                [JsonProperty("cosmos_servers_default_port")]
                public ushort CosmosServersDefaultPort { get; set; }
                /// <summary>
                /// Yields nothing when settings is null, when the optional condition key exists and
                /// holds false, or when the servers key is missing. A condition key that is absent
                /// from settings does not block the check.
                /// </summary>
                public override IEnumerable<EndPoint> EnumEndPoints(ISettings settings)
                {
                    if (settings != null)
                    {
                        if (!string.IsNullOrEmpty(this.CosmosCondition) && settings.TryGetValue<bool>(this.CosmosCondition, out var condition) && !condition)
                        {
                            yield break;
                        }
                        if (!settings.TryGetValue<string>(this.CosmosServers, out var servers))
                        {
                            yield break;
                        }
                        // Only the first character of the separator is used. An empty or missing
                        // separator means a comma.
                        var separator = string.IsNullOrEmpty(this.CosmosServersSeparator) ? ',' : this.CosmosServersSeparator[0];
                        foreach (var s in servers.Split(separator).Select(s => s.Trim()))
                        {
                            // Entries the helper cannot turn into a URI are skipped without any
                            // report.
                            if (!UriExtensions.TryCreateUri(s, out var uri))
                            {
                                continue;
                            }
                            // The default port replaces only a port implied by the scheme. For
                            // example, if an entry parses to https with port 443 and its text
                            // lacks "host:443", a configured port such as 8443 is used instead. An
                            // entry written with ":443" keeps 443.
                            if (uri.IsDefaultPort && this.CosmosServersDefaultPort != 0 && !s.Contains(uri.Host + ':' + uri.Port))
                            {
                                uri = new UriBuilder(uri) { Port = this.CosmosServersDefaultPort }.Uri;
                            }
                            yield return new EndPoint(uri, this.IgnoreServerCertificateErrors, this.IgnoreClientCertificateErrors, this.IgnoreHttpCodes);
                        }
                    }
                }
            }

            /// <summary>
            /// Chooses the ServerJson kind from the shape of the JSON token; it supports reading
            /// only.
            /// </summary>
            public class Converter : JsonConverter<ServerJson>
            {
                public override bool CanRead => true;
                public override ServerJson ReadJson(JsonReader reader, Type objectType, ServerJson existingValue, bool hasExistingValue, JsonSerializer serializer)
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.String:
                            {
                                return new UriString { Value = (string)reader.Value };
                            }
                        case JsonToken.StartArray:
                            {
                                // Array elements go through Parse, so they may be strings or
                                // objects. A nested array throws.
                                return new UriStrings { Values = JArray.Load(reader).Select(token => Parse(token)).ToArray() };
                            }
                        default:
                            // Any other token is loaded as an object. JObject.Load throws if the
                            // token is not one, for example a number.
                            return Parse(JObject.Load(reader));
                    }
                }
                private static ServerJson Parse(JToken token)
                {
                    switch (token.Type)
                    {
                        case JTokenType.Object:
                            {
                                var obj = (JObject)token;
                                // The keys are tested in this order and the first one present
                                // decides. An object with both uri and cosmos_address is therefore
                                // read as UriString. The chosen class is deserialized from the
                                // whole object, so it picks up the shared options too.
                                if (obj.ContainsKey("uri"))
                                {
                                    return token.ToObject<UriString>();
                                }
                                if (obj.ContainsKey("cosmos_address"))
                                {
                                    return token.ToObject<CosmosAddressJson>();
                                }
                                if (obj.ContainsKey("cosmos_addresses"))
                                {
                                    return token.ToObject<CosmosAddressesJson>();
                                }
                                if (obj.ContainsKey("cosmos_servers"))
                                {
                                    return token.ToObject<CosmosServersJson>();
                                }
                                break;
                            }
                        case JTokenType.String:
                            {
                                return new UriString { Value = token.Value<string>() };
                            }
                    }
                    // Reached by objects that have none of the four keys and by any other token
                    // type.
                    throw new Exception("Unknown json format");
                }
                /// <summary>
                /// Serialization is disabled; this converter is used only when deserializing.
                /// </summary>
                public override bool CanWrite => false;
                public override void WriteJson(JsonWriter writer, ServerJson value, JsonSerializer serializer)
                {
                    throw new NotSupportedException();
                }
            }
        }

        public class DomainRulesJson
        {
            [JsonProperty("domain")]
            public string Domain { get; set; }
            [JsonProperty("ignored_http_codes")]
            public IEnumerable<ushort> IgnoredHttpCodes { get; set; }
        }

        /// <summary>
        /// Shape of an address record in settings. A port of zero means that scheme is not offered,
        /// because TryCreateUris skips it.
        /// </summary>
        public class AddressJson
        {
            [JsonProperty("host")]
            public string Host { get; set; }
            [JsonProperty("http_port")]
            public ushort Port { get; set; }
            [JsonProperty("https_port")]
            public ushort SslPort { get; set; }
        }

        public enum UriScheme
        {
            Http,
            Https,
        }

        /// <summary>
        /// Builds an http or https URI and reports failure by returning false instead of throwing.
        /// </summary>
        public static bool TryCreateUri(UriScheme scheme, string host, ushort port, string pathAndQuery, out Uri uri)
        {
            uri = null;
            // Rejects values outside the enum, blank hosts and port zero before UriBuilder is
            // touched.
            if ((scheme != UriScheme.Http && scheme != UriScheme.Https) || string.IsNullOrWhiteSpace(host) || port == 0)
            {
                return false;
            }
            try
            {
                var builder = new UriBuilder();
                builder.Scheme = scheme == UriScheme.Http ? "http" : "https";
                builder.Host = host;
                builder.Port = port;
                if (!string.IsNullOrWhiteSpace(pathAndQuery))
                {
                    // Splits at the first question mark: "status?x=1" becomes path "status" and
                    // query "x=1". Without a question mark, the whole text is the path.
                    var i = pathAndQuery.IndexOf('?');
                    if (i == -1)
                    {
                        builder.Path = pathAndQuery;
                    }
                    else
                    {
                        builder.Path = pathAndQuery.Substring(0, i);
                        builder.Query = pathAndQuery.Substring(i + 1);
                    }
                }
                // Reading Uri can throw UriFormatException for an invalid host, and the catch
                // turns that into false.
                uri = builder.Uri;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<Uri> TryCreateUris(string host, ushort port, ushort sslPort, string pathAndQuery)
        {
            if (port != 0 && TryCreateUri(UriScheme.Http, host, port, pathAndQuery, out var uri))
            {
                yield return uri;
            }
            if (sslPort != 0 && TryCreateUri(UriScheme.Https, host, sslPort, pathAndQuery, out uri))
            {
                yield return uri;
            }
        }

        /// <summary>
        /// Reads the embedded config.json as text. If the resource name does not match, the stream
        /// is null and the StreamReader constructor throws ArgumentNullException.
        /// </summary>
        public static string LoadConfigurationResource()
        {
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(ConfigurationResourceName))
            using (var sr = new StreamReader(s))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Plain Newtonsoft deserialization; the converter attached to ServiceJson.Server handles
        /// the polymorphic server field.
        /// </summary>
        public static ConfigurationJson ParseConfigurationJson(string json) => JsonConvert.DeserializeObject<ConfigurationJson>(json);

        // Constants

        const string ConfigurationResourceName = "JalviBex.Tools.OneClient.ConnectionChecker.Resources.config.json";
    }
}
