// Stand-in for the Unity player (the host that loads these scripts): the console start that runs
// the app's frames and delivers a user's taps as typed commands.
using System;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelneNia.Player
{
    /// <summary>
    /// Plays the Unity player's part and no more: loads Boot with the cameras on a picture, runs the
    /// frames, and turns typed commands into what a user's taps deliver.
    /// </summary>
    public static class Player
    {
        public const string Help =
            "call Component.Method [argument] | wait seconds | camera picture | type text | touch taps\n" +
            "toggle Name on|off | options | set Category/Name [= value] | show | quit";

        /// <summary>
        /// A phone held upright, its cameras on the picture, the first scene loading.
        /// </summary>
        public static void Start(string picture, string scene = "Boot")
        {
            Screen.width = 720;
            Screen.height = 1280;
            Screen.dpi = 320;
            Screen.orientation = ScreenOrientation.Portrait;
            Engine.Reset();
            Scenes.Register();
            WebCamTexture.SourceImage = picture;
            SceneManager.LoadScene(scene);
            Engine.RunFrame();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2 || !Readable(args[0]))
            {
                Console.WriteLine("usage: Player picture.jpg [first scene]\n" + Help);
                return 2;
            }
            Start(args[0], args.Length > 1 ? args[1] : "Boot");
            while (Execute(Console.ReadLine() ?? "quit")) { }
            return 0;
        }

        /// <summary>
        /// Runs one command, then a frame; false on quit.
        /// </summary>
        public static bool Execute(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            string rest = words.Length > 1 ? words[1] : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "quit": PlayerPrefs.Save(); return false;
                    case "wait": Engine.RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture)); return true;
                    case "call": Call(rest); break;
                    case "camera": if (Readable(rest)) WebCamTexture.SourceImage = rest; break;
                    case "type": Focused().text = rest; break;
                    case "touch": Input.touches = new[] { new Touch { tapCount = int.Parse(rest) } }; break;
                    case "toggle": SetToggle(rest); break;
                    case "options": ListOptions(); return true;
                    case "set": SetOption(rest); break;
                    case "show": Show(); return true;
                    default: Console.WriteLine(Help); return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
                return true;
            }
            Engine.RunFrame();
            return true;
        }

        /// <summary>
        /// A public handler of a live component, with its argument, as a button, toggle or carousel
        /// of the scene calls it.
        /// </summary>
        static void Call(string command)
        {
            var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            int dot = parts[0].LastIndexOf('.');
            string type = parts[0].Substring(0, dot), name = parts[0].Substring(dot + 1);
            var component = Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>())
                .FirstOrDefault(c => c.GetType().Name == type) ?? throw new ArgumentException("no live " + type);
            var method = component.GetType().GetMethods().First(m => m.Name == name);
            var arguments = method.GetParameters().Select(p =>
                typeof(BaseEventData).IsAssignableFrom(p.ParameterType) ? new PointerEventData(EventSystem.current)
                : Convert.ChangeType(parts[1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, arguments);
        }

        /// <summary>
        /// A picture the cameras can show; else a "! " line.
        /// </summary>
        static bool Readable(string picture)
        {
            try
            {
                OpenCVForUnity.ImageFile.Read(picture, out _, out _);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + picture + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns a live Toggle, which tells its listeners as a tap does.
        /// </summary>
        static void SetToggle(string command)
        {
            int space = command.LastIndexOf(' ');
            string name = command.Substring(0, Math.Max(space, 0)), state = command.Substring(space + 1);
            if (state != "on" && state != "off")
                throw new ArgumentException("toggle Name on|off");
            var toggle = Engine.Objects.Where(g => g.activeInHierarchy && g.name == name).Select(g => g.GetComponent<Toggle>())
                .FirstOrDefault(t => t != null) ?? throw new ArgumentException("no live toggle " + name);
            toggle.isOn = state == "on";
        }

        static InputField Focused() =>
            Engine.Objects.SelectMany(g => g.GetComponents<InputField>()).FirstOrDefault(f => f.isFocused)
            ?? throw new InvalidOperationException("no input field is focused");

        static (string Label, MemberInfo Member)[] Options() =>
            typeof(SROptions).GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(m => m.GetCustomAttribute<SROptions.DisplayNameAttribute>() != null)
                .Select(m => (m.GetCustomAttribute<CategoryAttribute>().Category + "/" + m.GetCustomAttribute<SROptions.DisplayNameAttribute>().Name, m))
                .ToArray();

        static void ListOptions()
        {
            foreach (var (label, member) in Options())
            {
                var range = member.GetCustomAttribute<SROptions.NumberRangeAttribute>();
                Console.WriteLine(member is PropertyInfo p
                    ? label + " = " + p.GetValue(SROptions.Current) + (range != null ? " [" + range.Min + ".." + range.Max + "]" : string.Empty)
                    : label + " (action)");
            }
        }

        /// <summary>
        /// As the options panel does: a value is held within its NumberRange; a method runs.
        /// </summary>
        static void SetOption(string command)
        {
            var parts = command.Split('=', 2);
            var member = Options().First(o => o.Label == parts[0].Trim()).Member;
            if (member is MethodInfo method)
            {
                method.Invoke(SROptions.Current, null);
                return;
            }
            var property = (PropertyInfo)member;
            var text = parts[1].Trim();
            var range = member.GetCustomAttribute<SROptions.NumberRangeAttribute>();
            object value = property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, text)
                : range != null ? Math.Clamp(double.Parse(text, CultureInfo.InvariantCulture), range.Min, range.Max)
                : text;
            property.SetValue(SROptions.Current, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            Console.WriteLine(parts[0].Trim() + " = " + property.GetValue(SROptions.Current));
        }

        /// <summary>
        /// What the screen would show: the loaded scenes' objects with active state, position,
        /// scale and rotation (Euler angles), and each label's text.
        /// </summary>
        static void Show()
        {
            Console.WriteLine("scenes: " + string.Join(", ", Engine.LoadedScenes));
            foreach (var g in Engine.Objects.Where(g => g.transform.parent == null))
                Show(g.transform, string.Empty);
        }

        static void Show(Transform t, string indent)
        {
            var text = t.GetComponent<Text>();
            Console.WriteLine("{0}{1} [{2}] position {3} scale {4} rotation {5}{6}", indent, t.name, t.gameObject.activeSelf ? "active" : "inactive",
                t.position, t.localScale, t.rotation.eulerAngles, text != null ? " text \"" + text.text + "\"" : string.Empty);
            for (int i = 0; i < t.childCount; i++)
                Show(t.GetChild(i), indent + "  ");
        }
    }
}
