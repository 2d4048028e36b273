// Stand-in for the storage data-manager service (see PublisherService): a console program that
// hosts the service and pushes one storage event for each line typed on its standard input.
//   IAStorDataMgrSvc.exe [--server] [--state <SystemStateType>]
// A line is name=value pairs (a value with spaces in double quotes), for example
//   type=Insert severity=Info disk=SATA controller=0 enclosure=1 slot=3
//   state=CriticalStorage description=VRDegraded args=Volume_0000
// A line that sets a state other than NullState also sets what GetSystemState answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;

namespace IAStorDataMgrSvc
{
    class Program
    {
        /// <summary>
        /// The names a line may use, each for a member of ServiceMessageEventArgs or of one of its parts.
        /// </summary>
        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "type", "EventType" }, { "severity", "Severity" },
            { "state", "SystemState" }, { "title", "EventTitle" }, { "description", "EventDescription" },
            { "args", "EventArguments" },
            { "disk", "Type" }, { "direct", "DirectAttached" }, { "controller", "ParentController" },
            { "controllertype", "ParentControllerType" }, { "enclosure", "Enclosure" }, { "slot", "Slot" },
            { "port", "Port" }, { "phy", "Phy" }, { "usage", "Usage" },
            { "volume", "VolumeName" }, { "verifyerrors", "VerifyErrors" }, { "vendor", "Vendor" }
        };

        static int Main(string[] args)
        {
            PublisherService service = new PublisherService();
            service.ServerBit = args.Contains("--server");
            int state = Array.IndexOf(args, "--state");
            if (state >= 0)
                service.SystemState = (SystemStateType)ParseValue(typeof(SystemStateType), args.ElementAtOrDefault(state + 1) ?? "");

            using (ServiceHost host = service.Open())
            {
                Console.WriteLine("Listening at {0}; type one event a line, end with Ctrl+D", PublisherService.Address);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    try
                    {
                        ServiceMessageEventArgs e = Parse(line);
                        if (e.SystemEvent.SystemState != SystemStateType.NullState)
                            service.SystemState = e.SystemEvent.SystemState;
                        Console.WriteLine("Pushed to {0} client(s)", service.Publish(e));
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        Console.WriteLine("Skipped: " + ex.Message);
                    }
                }
            }
            return 0;
        }

        static ServiceMessageEventArgs Parse(string line)
        {
            ServiceMessageEventArgs e = new ServiceMessageEventArgs();
            object[] parts = { e, e.SystemEvent, e.DiskEvent, e.VolumeEvent, e.EnclosureEvent };
            foreach (Match pair in Regex.Matches(line, "([^\\s=]+)=(\"[^\"]*\"|\\S*)|\\S+"))
            {
                string name;
                if (!pair.Groups[1].Success || !Fields.TryGetValue(pair.Groups[1].Value, out name))
                    throw new FormatException("unknown field " + pair.Value);
                object part = parts.First(p => p.GetType().GetProperty(name) != null);
                PropertyInfo property = part.GetType().GetProperty(name);
                property.SetValue(part, ParseValue(property.PropertyType, pair.Groups[2].Value.Trim('"')));
            }
            return e;
        }

        static object ParseValue(Type type, string text)
        {
            if (type == typeof(string[]))
                return text.Split(',');
            if (!type.IsEnum)
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            string name = Enum.GetNames(type).FirstOrDefault(n => n.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw new FormatException("unknown value " + text + " for " + type.Name);
            return Enum.Parse(type, name);
        }
    }
}
