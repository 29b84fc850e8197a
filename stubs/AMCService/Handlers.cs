// Part of the stand-in AMC service (see Program.cs): it commands no real computer.
using System.Net;
using System.Text.Json.Nodes;
using static AMCService.Json;

namespace AMCService;

/// <summary>The command table, and the handlers of session, settings, discovery, groups, systems, logs and power.</summary>
public partial class State
{
    /// <summary>A handler, the activity-log component of an action (null for a read), and the members of its reply
    /// that an error reply carries empty ("{}", or [] for a name ending in "[]").</summary>
    private record Entry(Func<JsonNode, JsonObject> Run, string Component, string[] Members);

    private readonly Dictionary<string, Entry> commands = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

    private static readonly string[] PowerNames = { "", "", "On", "Sleep - Light", "Sleep - Deep", "Power Cycle (Off - Soft)", "Off - Hard",
        "Hibernate (Off - Soft)", "Off - Soft", "Power Cycle (Off - Hard)", "Master Bus Reset", "Diagnostic Interrupt (NMI)",
        "Off - Soft Graceful", "Off - Hard Graceful", "Master Bus Reset Graceful", "Power Cycle (Off - Soft Graceful)", "Power Cycle (Off - Hard Graceful)" };

    private void Add(string command, Func<JsonNode, JsonObject> run, string component, params string[] members) => commands[command] = new Entry(run, component, members);

    private JsonObject Target(JsonNode request, string member = "target") => System(I(request[member]?["TargetID"]));

    private void AddCommands()
    {
        Add("host-Connect", HostConnect, "Session", "session");
        Add("get-Settings", GetSettings, null, "value");
        Add("get-AllSettings", request => Ok().With("settings", Settings), null, "settings");
        Add("set-Settings", SetSettings, "Settings");
        Add("get-ADDomain", request => Ok().With("addomain", ADDomain), null, "addomain");
        Add("check-DomainAccount", CheckDomainAccount, null);
        Add("dash-Discover", Discover, "Discovery", "disocvery_res");
        Add("clear-JobQueue", ClearJobQueue, "Inventory");
        Add("get-Groups", request => Ok().WithList("group", Groups.OrderBy(g => I(g["GroupID"]) == AllSystems ? 0 : I(g["GroupID"]))
            .Select(g => new JsonObject { ["GroupID"] = I(g["GroupID"]), ["GroupName"] = GroupName(g) })), null, "group[]");
        Add("get-GroupInfo", GroupInfo, null, "target[]");
        Add("group-Action", GroupAction, "Group");
        Add("target-Action", TargetAction, "System");
        Add("get-TargetSettings", TargetSettings, null, "target_settings");
        Add("get-TargetPassword", TargetPassword, null, "targetIDPassword");
        Add("get-TargetInfo", request => Ok().WithList("inventory", List(Target(request), "inventory")), null, "inventory[]");
        Add("get-SystemHealth", request => Ok().WithList("inventory", List(Target(request), "health")), null, "inventory[]");
        Add("get-IPInterfaces", request => Ok().WithList("inventory", List(Target(request), "ipInterfaces")), null, "inventory[]");
        Add("LogEntryAll-System", request => Ok().WithList("reclogs", List(Target(request, "bticonfig_req"), "recordLog")), null, "reclogs[]");
        Add("bg-Inventory", BackgroundInventory, "Inventory");
        Add("get-ActivityLog", ReadActivityLog, null, "activity_log_response[]");
        Add("dash-Power", Power, "Power", "power_response");
        Add("dash-PowerGroup", PowerGroup, "Power");
        Add("get-TargetSupportedPowerStates", request => SupportedStates(States(Target(request))), null, "supported_power_states[]");
        Add("get-GroupSupportedPowerStates", request => SupportedStates(Systems.Count == 0 ? new List<int>()
            : Systems.Select(States).Aggregate((a, b) => a.Intersect(b).ToList())), null, "supported_power_states[]");
        Add("get-PowerStatus", PowerStatus, null, "group_power", "target_power_info[]");
        AddRedirectionCommands();
    }

    /// <summary>The systems of a group; an empty group answers "target":null, which the console shows as a group with no systems.</summary>
    private JsonObject GroupInfo(JsonNode request)
    {
        List<JsonObject> members = Members(Group(I(request["group"]?["GroupID"])));
        JsonObject reply = Ok().WithList("target", members.Select(s => s["target"]));
        if (members.Count == 0)
        {
            reply["target"] = null;
        }
        return reply;
    }

    #region Session and settings
    private JsonObject HostConnect(JsonNode request)
    {
        Log(1, "Session", "AMC console on '" + S(request["Hostname"]) + "' connected (user '" + WebUtility.UrlDecode(S(request["Username"]) ?? "") + "').");
        return Ok().With("session", new JsonObject { ["AMCConfigured"] = Configured, ["ApplicationString"] = S(request["ApplicationString"]) ?? "",
            ["Hostname"] = S(request["Hostname"]) ?? "", ["IPAddress"] = S(request["IPAddress"]) ?? "", ["UniqueID"] = Guid.NewGuid().ToString(), ["Username"] = S(request["Username"]) ?? "" });
    }

    /// <summary>Key AMCConfigured: "Yes" once settings were saved (or when seeded so), else "No"; other keys: that setting.</summary>
    private JsonObject GetSettings(JsonNode request)
    {
        string key = S(request["key"]?["Key"]) ?? "";
        string value = key == "AMCConfigured" ? (Configured ? "Yes" : "No")
            : Settings[key] is JsonValue setting ? setting.ToString() : throw new Fail(Err.NotFound, "There is no setting '" + key + "'.");
        return Ok().With("value", new JsonObject { ["Key"] = key, ["Value"] = value });
    }

    /// <summary>Stores the settings as sent, keeping the service's AppName, AppVersion and domain; a cloud server
    /// sent as null is kept as it was, disabled.</summary>
    private JsonObject SetSettings(JsonNode request)
    {
        JsonObject settings = request["settings"] as JsonObject ?? throw new Fail(Err.InvalidParameter, "The request holds no settings.");
        foreach (string port in new[] { "HttpPort", "HttpsPort" })
        {
            if (!int.TryParse(S(settings[port]), out int number) || number < 1 || number > 65535)
                throw new Fail(Err.InvalidParameter, "The " + port + " '" + S(settings[port]) + "' is not a valid port.");
        }
        JsonArray authentication = (settings["AuthenticationList"] as JsonArray ?? new JsonArray()).DeepClone().AsArray();
        foreach (JsonNode entry in authentication)
        {
            foreach (string key in new[] { "Identifier", "Username", "Password", "SchemeString" })
            {
                entry[key] ??= "";
            }
        }
        settings["AuthenticationList"] = authentication;
        if (settings["acmsSettings"] is not JsonObject)
        {
            settings["acmsSettings"] = Settings["acmsSettings"].DeepClone();
            settings["acmsSettings"]["Enable"] = false;
        }
        settings["AppName"] = S(Settings["AppName"]);
        settings["AppVersion"] = S(Settings["AppVersion"]);
        settings["DomainEnabled"] = B(ADDomain["DomainEnabled"]);
        settings["DomainName"] = S(ADDomain["DomainName"]);
        Settings = settings.DeepClone().AsObject();
        Configured = true;
        Log(1, "Settings", "AMC settings saved: " + authentication.Count + " authentication entries, HTTP port " + S(settings["HttpPort"]) + ", HTTPS port " + S(settings["HttpsPort"]) + ".");
        return Ok();
    }

    /// <summary>Checks "user", "DOMAIN\user" or "user@domain" against the AD domain and its accounts in the seed.</summary>
    private JsonObject CheckDomainAccount(JsonNode request)
    {
        string user = S(request["domain_account"]?["Username"]) ?? "", password = S(request["domain_account"]?["Password"]) ?? "";
        string domain = S(ADDomain["DomainName"]), name = user, given = null;
        if (!B(ADDomain["DomainEnabled"]))
            throw new Fail(Err.NotSupported, "Active Directory is not enabled on the AMC service.");
        int at = user.IndexOf('\\');
        if (at >= 0 || (at = user.IndexOf('@')) >= 0)
        {
            given = user[at] == '\\' ? user.Substring(0, at) : user.Substring(at + 1);
            name = user[at] == '\\' ? user.Substring(at + 1) : user.Substring(0, at);
        }
        bool domainMatches = given == null || given.Equals(domain, IgnoreCase) || given.Equals(domain.Split('.')[0], IgnoreCase);
        if (!domainMatches || !DomainAccounts.Any(account => name.Equals(S(account["Username"]), IgnoreCase) && password == S(account["Password"])))
            throw new Fail(Err.DomainAccount, "The domain user name or password is incorrect.");
        return Ok();
    }
    #endregion

    #region Discovery and jobs
    /// <summary>SingleHost (1): an IPv4 address, "localhost" or a known host name becomes a system; IPRange (2): each
    /// address of the range (at most 256; .0 and .255 left out); Domain (3): the known hosts of the configured AD domain.</summary>
    private JsonObject Discover(JsonNode request)
    {
        JsonNode discovery = request["disocvery_req"];
        int type = I(discovery?["DiscoveryType"]);
        if (type == 1)
        {
            string host = (S(discovery["SingleHost"]) ?? "").Trim();
            JsonObject system = Resolve(host) ?? throw new Fail(Err.HostNotFound, "The host '" + host + "' could not be resolved.");
            Log(1, "Discovery", "'" + host + "' is the DASH system '" + Name(system) + "'.");
            return Ok().With("disocvery_res", DiscoveryResponse(system, Name(system)));
        }
        if (type == 2)
        {
            string from = S(discovery["IPStartRange"]), to = S(discovery["IPEndRange"]);
            if (!IPv4(from, out uint first) || !IPv4(to, out uint last) || first > last)
                throw new Fail(Err.InvalidParameter, "The IP range '" + from + "' - '" + to + "' holds no addresses.");
            List<JsonObject> found = new List<JsonObject>();
            for (ulong address = first; address <= last && found.Count < 256; address++)
            {
                if ((address & 0xFF) != 0 && (address & 0xFF) != 255)
                    found.Add(AddSystem(null, IPv4((uint)address)));
            }
            if (found.Count == 0)
                throw new Fail(Err.NotFound, "No DASH systems were found in the IP range '" + from + "' - '" + to + "'.");
            if ((ulong)last - first >= 256)
                Log(2, "Discovery", "The IP range " + from + " - " + to + " holds more than 256 addresses; only the first 256 were probed.");
            Log(1, "Discovery", "Discovery of the IP range " + from + " - " + to + " found " + found.Count + " DASH systems.");
            return Ok().With("disocvery_res", DiscoveryResponse(found[0], from + " - " + to));
        }
        if (type == 3)
        {
            string domain = S(discovery["DomainName"]) ?? "";
            if (!B(ADDomain["DomainEnabled"]) || !domain.Equals(S(ADDomain["DomainName"]), IgnoreCase))
                throw new Fail(Err.NotFound, "'" + domain + "' is not the Active Directory domain of the AMC service.");
            List<JsonObject> found = KnownHosts.Where(known => known.Key.EndsWith("." + domain, IgnoreCase)).Select(known => AddSystem(known.Key, known.Value)).ToList();
            Log(1, "Discovery", "Discovery of the domain '" + domain + "' found " + found.Count + " DASH systems.");
            return Ok().With("disocvery_res", DiscoveryResponse(found.FirstOrDefault(), domain));
        }
        throw new Fail(Err.InvalidParameter, "Unknown discovery type " + type + ".");
    }

    private JsonObject Resolve(string host)
    {
        if (host.Equals("localhost", IgnoreCase))
            return AddSystem("localhost", "127.0.0.1");
        if (IPv4(host, out uint address))
            return AddSystem(null, IPv4(address));
        if (KnownHosts.TryGetValue(host, out string ip))
            return AddSystem(host, ip);
        return Systems.Find(system => Name(system).Equals(host, IgnoreCase));
    }

    /// <summary>The system with this address, or a new one in All Systems with the first configured credential.</summary>
    private JsonObject AddSystem(string name, string ip)
    {
        JsonObject system = Systems.Find(s => S(s["target"]["IP4Address"]) == ip);
        if (system != null)
            return system;
        name ??= KnownHosts.FirstOrDefault(known => known.Value == ip).Key ?? ip;
        system = NewSystem(name, ip, null);
        if (Settings["AuthenticationList"] is JsonArray credentials && credentials.Count > 0)
        {
            JsonNode credential = credentials.OrderBy(c => I(c["Priority"])).First();
            system["auth"] = new JsonObject { ["Port"] = I(credential["Port"]), ["Scheme"] = I(credential["Scheme"]), ["Transport"] = I(credential["Transport"]), ["Username"] = S(credential["Username"]) };
            system["password"] = S(credential["Password"]);
        }
        Log(1, "Discovery", "DASH system '" + name + "' (" + ip + ") added to All Systems.");
        return system;
    }

    private JsonObject DiscoveryResponse(JsonObject system, string hostname)
    {
        JsonObject response = (system ?? Template)["dash"].DeepClone().AsObject();
        response["DASHCapable"] = system != null;
        response["DASHPort"] = S((system ?? Template)["target"]["DASHPort"]);
        response["Hostname"] = hostname;
        return response;
    }

    /// <summary>Runs the queued jobs (inventory refreshes); each logs its completion.</summary>
    private JsonObject ClearJobQueue(JsonNode request)
    {
        Jobs.ForEach(job => Log(1, "Inventory", job));
        Jobs.Clear();
        return Ok();
    }

    private JsonObject BackgroundInventory(JsonNode request)
    {
        JsonObject system = Target(request);
        Jobs.Add("Inventory refresh of '" + Name(system) + "' completed.");
        Log(1, "Inventory", "Inventory refresh of '" + Name(system) + "' queued.");
        return Ok();
    }
    #endregion

    #region Groups and systems
    private JsonObject GroupAction(JsonNode request)
    {
        JsonNode action = request["group_action"];
        string name = S(action?["GroupName"])?.Trim(), verb = S(action?["GroupAction"]);
        if (verb == "AddGroup")
        {
            CheckGroupName(name, 0);
            Groups.Add(new JsonObject { ["GroupID"] = nextGroupID++, ["GroupName"] = name, ["Targets"] = new JsonArray() });
            Log(1, "Group", "Group '" + name + "' added.");
            return Ok();
        }
        if (verb != "RenameGroup" && verb != "DeleteGroup")
            throw new Fail(Err.InvalidParameter, "Unknown group action '" + verb + "'.");
        JsonObject group = UserGroup(I(action["GroupID"]), "The group 'All Systems' cannot be " + (verb == "RenameGroup" ? "renamed." : "deleted."));
        if (verb == "RenameGroup")
        {
            CheckGroupName(name, I(group["GroupID"]));
            Log(1, "Group", "Group '" + GroupName(group) + "' renamed to '" + name + "'.");
            group["GroupName"] = name;
        }
        else
        {
            Groups.Remove(group);
            Log(1, "Group", "Group '" + GroupName(group) + "' deleted.");
        }
        return Ok();
    }

    private JsonObject UserGroup(int id, string message)
    {
        JsonObject group = Group(id);
        return id == AllSystems ? throw new Fail(Err.AccessDenied, message) : group;
    }

    private void CheckGroupName(string name, int id)
    {
        if (string.IsNullOrEmpty(name))
            throw new Fail(Err.InvalidParameter, "A group name is required.");
        if (Groups.Any(group => I(group["GroupID"]) != id && GroupName(group).Equals(name, IgnoreCase)))
            throw new Fail(Err.AlreadyExists, "A group named '" + name + "' already exists.");
    }

    private static void Leave(JsonObject group, JsonObject system) => group["Targets"].AsArray().Remove(group["Targets"].AsArray().First(id => I(id) == ID(system)));

    /// <summary>AddToGroup (systems already in the group are left; none new is an error), RemoveFromGroup, DeleteTarget.</summary>
    private JsonObject TargetAction(JsonNode request)
    {
        JsonNode action = request["target_action"];
        List<JsonObject> systems = (action?["TargetID"] as JsonArray ?? new JsonArray()).Select(id => System(I(id))).Distinct().ToList();
        if (systems.Count == 0)
            throw new Fail(Err.InvalidParameter, "No system was named.");
        string names = string.Join(", ", systems.Select(system => "'" + Name(system) + "'")), verb = S(action["TargetAction"]);
        if (verb == "DeleteTarget")
        {
            foreach (JsonObject system in systems)
            {
                Groups.Where(g => I(g["GroupID"]) != AllSystems && InGroup(g, system)).ToList().ForEach(g => Leave(g, system));
                Systems.Remove(system);
            }
            Log(1, "System", names + " deleted from AMC.");
            return Ok();
        }
        if (verb == "AddToGroup")
        {
            JsonObject group = Group(I(action["GroupID"]));
            List<JsonObject> added = systems.Where(system => !InGroup(group, system)).ToList();
            if (added.Count == 0)
                throw new Fail(Err.AlreadyExists, names + (systems.Count > 1 ? " are" : " is") + " already in the group '" + GroupName(group) + "'.");
            added.ForEach(system => group["Targets"].AsArray().Add(ID(system)));
            Log(1, "System", string.Join(", ", added.Select(system => "'" + Name(system) + "'")) + " added to the group '" + GroupName(group) + "'.");
            return Ok();
        }
        if (verb == "RemoveFromGroup")
        {
            JsonObject group = UserGroup(I(action["GroupID"]), "Systems cannot be removed from 'All Systems'; delete them from AMC instead.");
            JsonObject outside = systems.Find(system => !InGroup(group, system));
            if (outside != null)
                throw new Fail(Err.NotFound, "'" + Name(outside) + "' is not in the group '" + GroupName(group) + "'.");
            systems.ForEach(system => Leave(group, system));
            Log(1, "System", names + " removed from the group '" + GroupName(group) + "'.");
            return Ok();
        }
        throw new Fail(Err.InvalidParameter, "Unknown system action '" + verb + "'.");
    }

    private JsonObject TargetSettings(JsonNode request)
    {
        JsonObject system = Target(request, "target_info");
        JsonObject settings = system["auth"].DeepClone().AsObject();
        settings["DASHPort"] = S(system["target"]["DASHPort"]);
        settings["ErrorMessage"] = "";
        settings["LastOSState"] = S(system["target"]["LastOSState"]);
        settings["MACAddress"] = S(system["target"]["MACAddress"]);
        return Ok().With("target_settings", settings);
    }

    private JsonObject TargetPassword(JsonNode request)
    {
        JsonObject system = System(I(request["TargetID"]));
        return Ok().With("targetIDPassword", new JsonObject { ["Password"] = S(system["password"]), ["TargetID"] = ID(system).ToString() });
    }

    /// <summary>Entries after ActivityLogStartLogID, oldest first, whose severity is in the Severity bit mask (1, 2, 4;
    /// 0 = all) and whose SourceSystem matches ("" or "All" = all); at most ActivityLogMaxRows (0 or less = no limit).</summary>
    private JsonObject ReadActivityLog(JsonNode request)
    {
        JsonNode filter = request["activity_log_req"];
        int start = I(filter?["ActivityLogStartLogID"]), rows = I(filter?["ActivityLogMaxRows"]), severity = I(filter?["Severity"]);
        string source = S(filter?["SourceSystem"]) ?? "";
        IEnumerable<JsonObject> entries = ActivityLog.Where(entry => I(entry["LogID"]) > start && (severity == 0 || (I(entry["Severity"]) & severity) != 0)
            && (source == "" || source.Equals("All", IgnoreCase) || source.Equals(S(entry["SourceSystem"]), IgnoreCase)));
        return Ok().WithList("activity_log_response", rows > 0 ? entries.Take(rows) : entries);
    }
    #endregion

    #region Power
    private static string PowerText(int state) => state >= 2 && state < PowerNames.Length ? PowerNames[state] : "Unknown";

    private static List<int> States(JsonObject system) => List(system, "powerStates").Select(I).ToList();

    private static JsonObject SupportedStates(IEnumerable<int> states) => Ok().WithList("supported_power_states", states.Select(state => new JsonObject
        { ["Description"] = "Changes the power state of the system to '" + PowerText(state) + "'.", ["Text"] = PowerText(state), ["Value"] = state }));

    private JsonObject Power(JsonNode request)
    {
        JsonObject system = Target(request, "power_req");
        string action = S(request["power_req"]["PowerAction"]);
        if (action == "GetPowerState")
            return Ok().With("power_response", new JsonObject { ["PowerState"] = PowerText(I(system["powerState"])), ["PowerStateValue"] = I(system["powerState"]) });
        if (action != "SetPowerState")
            throw new Fail(Err.InvalidParameter, "Unknown power action '" + action + "'.");
        SetPower(system, I(request["power_req"]["setPowerState"]));
        return Ok();
    }

    /// <summary>Applies a supported power state: resets and power cycles end On, graceful offs end Off.</summary>
    private void SetPower(JsonObject system, int state)
    {
        if (!States(system).Contains(state))
            throw new Fail(Err.NotSupported, "'" + Name(system) + "' does not support the power state '" + PowerText(state) + "' (" + state + ").");
        int result = state == 5 || state >= 9 && state <= 11 || state >= 14 ? 2 : state == 12 ? 8 : state == 13 ? 6 : state;
        system["powerState"] = result;
        system["target"]["LastPowerState"] = PowerText(result);
        powerUpdate++;
        Log(1, "Power", "Power state '" + PowerText(state) + "' applied to '" + Name(system) + "'; it is now '" + PowerText(result) + "'.");
    }

    /// <summary>Applies the state to each system of the group that supports it; the others are logged as warnings.</summary>
    private JsonObject PowerGroup(JsonNode request)
    {
        JsonObject group = Group(I(request["power_req_g"]?["GroupID"]));
        int state = I(request["power_req_g"]["setPowerState"]);
        List<JsonObject> members = Members(group), able = members.Where(system => States(system).Contains(state)).ToList();
        if (members.Count == 0)
            throw new Fail(Err.NotFound, "The group '" + GroupName(group) + "' has no systems.");
        if (able.Count == 0)
            throw new Fail(Err.NotSupported, "No system of the group '" + GroupName(group) + "' supports the power state '" + PowerText(state) + "'.");
        members.Except(able).ToList().ForEach(system => Log(2, "Power", "'" + Name(system) + "' does not support the power state '" + PowerText(state) + "'; left as it is."));
        able.ForEach(system => SetPower(system, state));
        return Ok();
    }

    private JsonObject PowerStatus(JsonNode request)
    {
        JsonObject group = Group(I(request["group_power"]?["GroupID"]));
        return Ok().With("group_power", new JsonObject { ["GroupID"] = I(group["GroupID"]), ["LastUpdate"] = powerUpdate })
            .WithList("target_power_info", Members(group).Select(system => new JsonObject { ["LastPowerState"] = S(system["target"]["LastPowerState"]), ["TargetID"] = ID(system) }));
    }
    #endregion
}
