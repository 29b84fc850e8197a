// Part of the stand-in AMC service (see Program.cs): it commands no real computer.
using System.Net;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using static AMCService.Json;

namespace AMCService;

/// <summary>An error the service answers with: ErrorCode > 0 and a message the console shows.</summary>
public class Fail : Exception
{
    public int Code;

    public Fail(int code, string message) : base(message)
    {
        Code = code;
    }
}

/// <summary>The (Windows) error codes of the stand-in.</summary>
public static class Err
{
    public const int UnknownCommand = 1, AccessDenied = 5, NotSupported = 50, InvalidParameter = 87, Busy = 170,
        AlreadyExists = 183, NotFound = 1168, DomainAccount = 0x1007, NoUSBInstance = 6504, HostNotFound = 11001;
}

/// <summary>
/// Tolerant reading of the console's DataContractJsonSerializer requests, and the double-serialized replies:
/// each member a string holding a JSON document, each list an array of such strings.
/// </summary>
public static class Json
{
    public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

    public static string Doc(JsonNode node) => node == null ? "null" : node.ToJsonString(Options);

    /// <summary>A number, also one sent as a string (TargetIDPassword.TargetID); 0 when missing.</summary>
    public static int I(JsonNode node)
    {
        if (node is JsonValue value)
        {
            if (value.TryGetValue(out int i))
                return i;
            if (value.TryGetValue(out long l))
                return (int)l;
            if (value.TryGetValue(out string s) && int.TryParse(s, out i))
                return i;
            if (value.TryGetValue(out bool b))
                return b ? 1 : 0;
        }
        return 0;
    }

    public static string S(JsonNode node) => node is JsonValue ? node.ToString() : null;

    public static bool B(JsonNode node) => node is JsonValue value && value.TryGetValue(out bool b) ? b : I(node) != 0 || "true".Equals(S(node), IgnoreCase);

    public static JsonArray Arr(IEnumerable<string> items) => new JsonArray(items.Select(item => (JsonNode)item).ToArray());

    public static string Error(int code, string message) => Doc(new JsonObject { ["ErrorCode"] = code, ["ErrorMessage"] = message });

    public static JsonObject Ok() => new JsonObject { ["error"] = Error(0, "") };

    public static JsonObject With(this JsonObject reply, string name, JsonNode doc)
    {
        reply[name] = Doc(doc);
        return reply;
    }

    public static JsonObject WithList(this JsonObject reply, string name, IEnumerable<JsonNode> docs)
    {
        reply[name] = new JsonArray(docs.Select(doc => (JsonNode)Doc(doc)).ToArray());
        return reply;
    }
}

/// <summary>
/// The service's state in memory, seeded from seed.json, and the dispatch of a command to its handler.
/// A system is the seed's "template" with its own values over it: "target" (the Targets row), "auth", "password",
/// "powerState", "powerStates", "dash", "inventory", "health", "ipInterfaces", "recordLog", "boot", "kvm", "usb",
/// "text", "firmware", "indication". A group is {GroupID, GroupName, Targets:[ids]}; All Systems (1) holds every system.
/// </summary>
public partial class State
{
    public const int AllSystems = 1;
    public JsonObject Settings, ADDomain, Template;
    public JsonArray DomainAccounts, DeployImages, FirmwareImages;
    public bool Configured;
    public readonly List<JsonObject> Systems = new List<JsonObject>(), Groups = new List<JsonObject>(), ActivityLog = new List<JsonObject>();
    public readonly List<string> Jobs = new List<string>();
    public readonly Dictionary<string, string> KnownHosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private int lastTargetID, nextGroupID = 100, lastLogID;
    private uint powerUpdate;

    public State(string seedPath)
    {
        JsonObject seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
        Settings = seed["settings"].AsObject();
        ADDomain = seed["adDomain"].AsObject();
        Template = seed["template"].AsObject();
        DomainAccounts = seed["domainAccounts"].AsArray();
        DeployImages = seed["deployImages"].AsArray();
        FirmwareImages = seed["firmwareImages"].AsArray();
        Configured = B(seed["amcConfigured"]);
        Settings["DomainEnabled"] = B(ADDomain["DomainEnabled"]);
        Settings["DomainName"] = S(ADDomain["DomainName"]);
        foreach (KeyValuePair<string, JsonNode> host in seed["knownHosts"].AsObject())
        {
            KnownHosts[host.Key] = S(host.Value);
        }
        foreach (JsonNode system in seed["systems"].AsArray())
        {
            NewSystem(S(system["name"]), S(system["ip"]), system.AsObject());
        }
        foreach (JsonNode group in seed["groups"].AsArray())
        {
            Groups.Add(group.DeepClone().AsObject());
            nextGroupID = Math.Max(nextGroupID, I(group["GroupID"]) + 1);
        }
        foreach (JsonNode entry in seed["activityLog"].AsArray())
        {
            Log(I(entry["Severity"]), S(entry["Component"]), S(entry["Description"]), S(entry["SourceSystem"]));
        }
        Log(1, "Service", "AMC stand-in service started with " + Systems.Count + " DASH systems.");
        AddCommands();
    }

    /// <summary>
    /// Answers one command with its handler's reply, or with the error and empty values of the members the console
    /// reads. A failed action is also logged as an Error entry of the activity log.
    /// </summary>
    public string Handle(string command, string body)
    {
        lock (this)
        {
            if (!commands.TryGetValue(command ?? "", out Entry entry))
            {
                Console.WriteLine("'" + command + "': unknown command");
                return Doc(new JsonObject { ["error"] = Error(Err.UnknownCommand, "The AMC service has no command '" + command + "'.") });
            }
            try
            {
                JsonObject reply = entry.Run(string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body) ?? new JsonObject());
                Console.WriteLine("'" + command + "': ok");
                return Doc(reply);
            }
            catch (Exception exception)
            {
                Fail fail = exception as Fail ?? new Fail(Err.InvalidParameter, "The request of '" + command + "' is not valid: " + exception.Message);
                Console.WriteLine("'" + command + "': " + fail.Code + " " + fail.Message);
                if (entry.Component != null)
                    Log(4, entry.Component, fail.Message);
                JsonObject reply = new JsonObject { ["error"] = Error(fail.Code, fail.Message) };
                foreach (string member in entry.Members)
                {
                    reply[member.TrimEnd('[', ']')] = member.EndsWith("[]") ? new JsonArray() : "{}";
                }
                return Doc(reply);
            }
        }
    }

    public void Log(int severity, string component, string description, string source = "AMC Service")
    {
        ActivityLog.Add(new JsonObject { ["Component"] = component, ["Description"] = description, ["LogID"] = ++lastLogID, ["Severity"] = severity,
            ["SourceSystem"] = source ?? "AMC Service", ["TimeCreated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
    }

    #region Systems and groups
    /// <summary>A new system in All Systems: the template with its tokens filled in and the seed's own values over it.</summary>
    public JsonObject NewSystem(string name, string ip, JsonObject values)
    {
        byte[] b = IPAddress.Parse(ip).GetAddressBytes();
        string text = Doc(Template).Replace("{name}", name).Replace("{ip}", ip)
            .Replace("{mac}", string.Format("00:1A:2B:{0:X2}:{1:X2}:{2:X2}", b[1], b[2], b[3]))
            .Replace("{guid}", "4C4C4544-0000-4E4C-8000-0000" + Convert.ToHexString(b));
        JsonObject system = JsonNode.Parse(text).AsObject();
        foreach (KeyValuePair<string, JsonNode> value in values ?? new JsonObject())
        {
            if (value.Key == "target")
            {
                foreach (KeyValuePair<string, JsonNode> field in value.Value.AsObject())
                {
                    system["target"][field.Key] = field.Value?.DeepClone();
                }
            }
            else if (value.Key != "name" && value.Key != "ip")
            {
                system[value.Key] = value.Value?.DeepClone();
            }
        }
        system["target"]["TargetID"] = ++lastTargetID;
        system["target"]["LastPowerState"] = PowerText(I(system["powerState"]));
        Systems.Add(system);
        return system;
    }

    public JsonObject System(int id) => Systems.Find(system => ID(system) == id) ?? throw new Fail(Err.NotFound, "There is no DASH system with the id " + id + ".");

    public JsonObject Group(int id) => Groups.Find(group => I(group["GroupID"]) == id) ?? throw new Fail(Err.NotFound, "There is no group with the id " + id + ".");

    public static int ID(JsonObject system) => I(system["target"]["TargetID"]);

    public static string Name(JsonObject system) => S(system["target"]["DNSName"]);

    public static string GroupName(JsonObject group) => S(group["GroupName"]);

    public bool InGroup(JsonObject group, JsonObject system) => I(group["GroupID"]) == AllSystems ? Systems.Contains(system) : group["Targets"].AsArray().Any(id => I(id) == ID(system));

    public List<JsonObject> Members(JsonObject group) => Systems.Where(system => InGroup(group, system)).ToList();

    public static JsonArray List(JsonObject system, string key) => system[key].AsArray();

    /// <summary>The instance at a 0-based position of a system's list, as the windows send it (boot, KVM, USB).</summary>
    public static JsonObject Instance(JsonObject system, string key, int index, string kind)
    {
        JsonArray list = List(system, key);
        return index >= 0 && index < list.Count ? list[index].AsObject() : throw new Fail(Err.NotFound, "'" + Name(system) + "' has no " + kind + " instance " + index + ".");
    }

    public static string Host(JsonObject system) => S(system["target"]["IP4Address"]) is string ip && ip != "" ? ip : Name(system);

    /// <summary>An absolute http, https or ftp URL (of an image); anything else is refused.</summary>
    public static string CheckUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            throw new Fail(Err.InvalidParameter, "An image URL is required.");
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https" && uri.Scheme != "ftp"))
            throw new Fail(Err.InvalidParameter, "'" + url + "' is not a valid http, https or ftp URL.");
        return url.Trim();
    }

    public static bool IPv4(string text, out uint value)
    {
        value = 0;
        if (text == null || text.Count(c => c == '.') != 3 || !IPAddress.TryParse(text.Trim(), out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
            return false;
        byte[] b = address.GetAddressBytes();
        value = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        return true;
    }

    public static string IPv4(uint value) => new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }).ToString();
    #endregion
}
