/*
 * Runs one text command and returns the text to print. The first word picks the action: step the
 * engine, set an input axis, load a level, or reach objects by reflection. Paths start at a source
 * that FindSource finds, either a BindingManager name or a type's static Instance or GetInstance.
 * Member then walks each segment as a field, a property or a list index. Call and Do return the
 * ClientService events raised since the last drain; Listen records these into the shared buffer,
 * and Replies empties it. Any exception becomes "error: " plus its message.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Gravity;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// The commands a user gives the host, one a line: frames, wait, get, set, do, call, axis, level,
/// back. Each returns what it prints.
/// </summary>
public class CommandHost
{
    /// <summary>
    /// Record appends to this buffer whenever a subscribed event fires, and only Replies empties
    /// it. An event raised during frames or wait therefore shows up in the next do or call reply.
    /// </summary>
    readonly StringBuilder replies = new StringBuilder();
    /// <summary>
    /// Keeps Listen from attaching a second set of handlers, which would record every event more
    /// than once.
    /// </summary>
    bool listening;

    public string Execute(string line)
    {
        // RemoveEmptyEntries keeps repeated spaces from making empty arguments.
        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // A missing argument makes rest[i] throw IndexOutOfRangeException, which the catch below
        // reports as an error.
        var rest = parts.Skip(1).ToArray();
        try
        {
            switch (parts[0])
            {
                case "frames":
                    EngineHost.Frames(int.Parse(rest[0]));
                    return "ok";
                case "wait":
                    // The invariant culture makes "0.5" parse the same on every machine locale.
                    EngineHost.Wait(float.Parse(rest[0], CultureInfo.InvariantCulture));
                    return "ok";
                case "get":
                    // Reads the final segment from its owner. For example, "get
                    // Menu.Flags.0.IconName" walks from Menu to Flags to item 0 and then reads
                    // IconName.
                    return Show(Resolve(rest[0], out var owner, out var last) == null ? null : Member(owner, last));
                case "set":
                    // The value words are joined again with single spaces, so a value may contain
                    // spaces, but runs of spaces shrink to one.
                    return Set(rest[0], string.Join(" ", rest.Skip(1)));
                case "do":
                    return Do(rest[0]);
                case "call":
                    return Call(rest[0], rest.Skip(1).ToArray());
                case "axis":
                    Input.SetAxis(rest[0], float.Parse(rest[1], CultureInfo.InvariantCulture));
                    return "ok";
                case "level":
                    // rest[0] names the scene and rest[1] its assets, as in "level City
                    // CityAssets". The global scene type and assets are set before LoadScene, and
                    // then one frame runs before the reply.
                    GlobalInfoManager.Instance.CurrentGameSceneType = SceneType.DefaultLandMap;
                    GlobalInfoManager.Instance.CurrentSceneAssets = rest[1];
                    LevelLoaderManager.LoadScene(new[] { rest[0], rest[1] });
                    EngineHost.Frame();
                    return "ok";
                case "back":
                    return Show(ScreenManagerEx.Instance.OnExecutePhysicExit());
                default:
                    return "unknown command " + parts[0];
            }
        }
        catch (Exception e)
        {
            // Methods run through reflection wrap their exceptions in TargetInvocationException.
            // Unwrapping one level prints the message of the exception actually thrown.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return "error: " + e.Message;
        }
    }

    /// <summary>
    /// Source.Path: the source is a name given to BindingManager, else a class with a static
    /// Instance; each segment of the path is a property, a number selects a list item.
    /// Returns the source and leaves the owner of the last segment and its name.
    /// </summary>
    static object Resolve(string path, out object owner, out string last)
    {
        // The first segment names the source. Every middle segment is walked, and the last one is
        // left unread so the caller can get, set or execute it. For "Menu.Flags.0", the owner is
        // the Flags list and last is "0". For a single-segment path, the owner is the source
        // itself.
        var names = path.Split('.');
        object value = FindSource(names[0]);
        if (value == null) throw new ArgumentException("no source " + names[0]);
        var source = value;
        for (int i = 1; i < names.Length - 1; i++)
        {
            value = Member(value, names[i]);
        }
        owner = value;
        last = names[names.Length - 1];
        return source;
    }

    static object Member(object value, string name)
    {
        // A numeric segment is an index, so value must implement IList.
        if (int.TryParse(name, out var index)) return ((IList)value)[index];
        // Public fields are tried before Utility.GetPropertyValue.
        var field = value.GetType().GetField(name);
        if (field != null) return field.GetValue(value);
        return Utility.GetPropertyValue(value, name);
    }

    static object FindSource(string name)
    {
        var bm = BindingManager.Instance;
        // Names registered with BindingManager take precedence over type names.
        var source = bm != null ? bm.GetSource(name) : null;
        if (source != null) return source;
        // Searches every loaded assembly and skips any that throws ReflectionTypeLoadException.
        // Matching uses the simple Name, so of two same-named types in different namespaces, the
        // first one found wins.
        var type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
            .FirstOrDefault(t => t.Name == name);
        if (type == null) return null;
        var flags = BindingFlags.Public | BindingFlags.Static;
        // A public static Instance property is tried first, then a parameterless static
        // GetInstance. If neither exists, the result is null, and Resolve reports "no source".
        var prop = type.GetProperty("Instance", flags);
        if (prop != null) return prop.GetValue(null);
        var get = type.GetMethod("GetInstance", flags, null, Type.EmptyTypes, null);
        return get != null ? get.Invoke(null, null) : null;
    }

    string Set(string path, string text)
    {
        Resolve(path, out var owner, out var last);
        // Only properties can be set. A field or an index segment leaves prop null, and the
        // command ends in an error.
        var prop = owner.GetType().GetProperty(last);
        Utility.SetPropertyValue(owner, last, Convert(text, prop.PropertyType));
        // The property is read again after the write, so the reply shows whatever value the setter
        // kept.
        return Show(prop.GetValue(owner));
    }

    string Do(string path)
    {
        Resolve(path, out var owner, out var last);
        var command = Member(owner, last) as ICommand;
        if (command == null) return "not a command: " + path;
        // A command whose CanExecute is false is not run.
        if (!command.CanExecute()) return "disabled";
        command.Execute();
        return Replies("done");
    }

    /// <summary>
    /// Calls a method of ClientService.Instance.ServerService as a menu does and prints the reply
    /// events it raised.
    /// </summary>
    string Call(string name, string[] args)
    {
        // Subscribes before the invoke, so events raised during this call are recorded.
        Listen();
        var service = ClientService.Instance.ServerService;
        var method = service.GetType().GetMethods()
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
        if (method == null) return "no method " + name + " with " + args.Length + " arguments";
        var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        method.Invoke(service, values);
        return Replies("called");
    }

    string Replies(string none)
    {
        // TrimEnd drops the newline left by the last AppendLine. Clearing the buffer means the
        // next command starts with no replies.
        var text = replies.Length > 0 ? replies.ToString().TrimEnd() : none;
        replies.Clear();
        return text;
    }

    /// <summary>
    /// Subscribes to every event of ClientService, so a call prints the replies it raised.
    /// </summary>
    void Listen()
    {
        if (listening) return;
        listening = true;
        var client = ClientService.Instance;
        // Record is private, so NonPublic | Instance is needed to find it.
        var record = GetType().GetMethod("Record", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var e in client.GetType().GetEvents())
        {
            var invoke = e.EventHandlerType.GetMethod("Invoke");
            // Builds a delegate of each event's exact signature that boxes every argument into an
            // object[] and passes it to Record with the event name. An (int, string) event yields
            // (a, b) => this.Record(name, new object[] { (object)a, (object)b }).
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var array = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
            var body = Expression.Call(Expression.Constant(this), record, Expression.Constant(e.Name), array);
            e.AddEventHandler(client, Expression.Lambda(e.EventHandlerType, body, ps).Compile());
        }
    }

    void Record(string name, object[] args)
    {
        // Writes one line per event: its name, then each argument formatted by Show.
        replies.AppendLine(name + " " + string.Join(" ", args.Select(Show)));
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        // Enums are parsed by member name. Other types go through ChangeType with the invariant
        // culture, so "3" becomes an int and "true" a bool.
        if (type.IsEnum) return Enum.Parse(type, text);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        if (value == null) return "null";
        // A destroyed Unity object is not a null reference but compares false, so it is shown as
        // null.
        if (value is UnityEngine.Object o && !o) return "null";
        if (value is GameObject go) return go.name + (go.activeSelf ? " (active)" : " (inactive)");
        if (value is float f) return f.ToString(CultureInfo.InvariantCulture);
        // A string is IEnumerable of chars, so it is excluded here to keep it whole.
        if (value is string || !(value is IEnumerable list)) return value.ToString();
        // Formats collections recursively, so a list holding "a" and "b" prints as "[a, b]".
        return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
    }
}
