// Plain stand-in of the user's mouse and keyboard: one typed command a line (shared/DESIGN.md).
//   click NAME | click | click X Y     key KEY          mouse X Y | drag X Y
//   down NAME | up                     enter NAME | exit
//   type NAME TEXT   select NAME INDEX|TEXT   slide NAME VALUE   toggle NAME [on|off]
//   show NAME (or Cursor)   wait SECONDS   frames N   quit
// A NAME with spaces is written in double quotes; "Parent/Child" names a child.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TypedInput
    {
        static GameObject hovered, pressed;

        internal static void Execute(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, 2);
            string rest = w.Length > 1 ? w[1].Trim() : "";
            try
            {
                switch (w[0])
                {
                    case "": break;
                    case "quit": Application.Quit(); break;
                    case "key": Input.down.Add((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                    case "mouse":
                    case "drag": SetMouse(rest); break;
                    case "click":
                        if (rest == "" || char.IsDigit(rest[0])) { if (rest != "") SetMouse(rest); Input.mouseDown = true; }
                        else Click(Target(ref rest));
                        break;
                    case "down": Down(Target(ref rest)); break;
                    case "up": Up(); break;
                    case "enter": Enter(Target(ref rest)); break;
                    case "exit": Exit(); break;
                    case "type": Control<Selectable>(ref rest, c => SetText(c, rest)); break;
                    case "select": Control<Selectable>(ref rest, c => Select(c, rest)); break;
                    case "slide": Control<Slider>(ref rest, s => s.value = float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "toggle": Control<Toggle>(ref rest, t => t.isOn = rest == "" ? !t.isOn : rest == "on"); break;
                    case "show": Show(rest); break;
                    default: Console.WriteLine("[input] unknown command: " + w[0]); break;
                }
            }
            catch (Rejected e) { Console.WriteLine("[input] " + e.Message); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>An input the user could not have given: no such object, or one hidden or covered.</summary>
        sealed class Rejected : Exception { public Rejected(string message) : base(message) { } }

        /// <summary>Takes the leading NAME off rest and finds its active object.</summary>
        static GameObject Target(ref string rest)
        {
            string name;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                name = rest.Substring(1, end - 1);
                rest = rest.Substring(end + 1).Trim();
            }
            else
            {
                string[] parts = rest.Split(new[] { ' ' }, 2);
                name = parts[0];
                rest = parts.Length > 1 ? parts[1] : "";
            }
            GameObject go = Player.FindPath(name, false);
            if (go == null) throw new Rejected("no active object named " + name);
            Canvas own = go.transform.GetComponentsInParent<Canvas>().FirstOrDefault();
            if (own != null && !own.enabled) throw new Rejected(name + " is on a hidden canvas");
            // Unlike the engine, which raycasts against drawn graphics, any enabled canvas with an
            // Image and a higher sortingOrder than the target's own canvas counts as covering it,
            // wherever that canvas lies on screen.
            Canvas cover = Player.LiveComponents().OfType<Canvas>().FirstOrDefault(c =>
                c.enabled && c != own && c.GetComponent<UI.Image>() != null && c.sortingOrder > (own == null ? 0 : own.sortingOrder));
            if (cover != null) throw new Rejected(name + " is covered by " + cover.name);
            return go;
        }

        static void Control<T>(ref string rest, Action<T> act) where T : Component
        {
            GameObject go = Target(ref rest);
            T c = go.GetComponents<T>().FirstOrDefault(x => !(x is Selectable s) || s.interactable && s.enabled);
            if (c == null) Console.WriteLine("[input] " + go.name + " takes no such input now");
            else act(c);
        }

        static void SetMouse(string xy)
        {
            float[] p = xy.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            Input.mousePosition = new Vector3(p[0], p[1], 0);
        }

        static void SetText(Selectable c, string text)
        {
            if (c is InputField f) f.text = text;
            else if (c is TMP_InputField t) t.text = text;
        }

        static void Select(Selectable c, string value)
        {
            if (c is TMP_Dropdown t)
            {
                t.value = int.TryParse(value, out int i) ? i : t.options.FindIndex(o => o.text == value);
                t.Hide();
            }
            else if (c is Dropdown d) d.value = int.TryParse(value, out int j) ? j : d.options.FindIndex(o => o.text == value);
        }

        static void Click(GameObject go)
        {
            Control<Selectable>(ref go, s =>
            {
                if (s is Button b) b.onClick.Invoke();
                else if (s is Toggle t) t.isOn = !t.isOn;
                else if (s is TMP_Dropdown d) d.Show();
            });
        }

        static void Control<T>(ref GameObject go, Action<T> act) where T : Selectable
        {
            T c = go.GetComponents<T>().FirstOrDefault(x => x.interactable && x.enabled);
            if (c == null) Console.WriteLine("[input] " + go.name + " takes no click now");
            else act(c);
        }

        static bool Collides(GameObject go) => go != null && go.activeInHierarchy && go.GetComponents<Collider2D>().Any(c => c.enabled);

        static void Message(GameObject go, string message)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>()) Player.Send(b, message);
        }

        /// <summary>Pointer events go to the handlers of the nearest object up the hierarchy that has one.</summary>
        static void Pointer<T>(GameObject go, Action<T> call)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers) call(h);
                return;
            }
        }

        static void Enter(GameObject go)
        {
            Exit();
            hovered = go;
            Pointer<IPointerEnterHandler>(go, h => h.OnPointerEnter(new PointerEventData(null)));
            if (Collides(go)) Message(go, "OnMouseEnter");
        }

        static void Exit()
        {
            if (hovered == null) return;
            GameObject go = hovered;
            hovered = null;
            Pointer<IPointerExitHandler>(go, h => h.OnPointerExit(new PointerEventData(null)));
            if (Collides(go)) Message(go, "OnMouseExit");
        }

        static void Down(GameObject go)
        {
            pressed = go;
            Input.mouseDown = true;
            // Down, drag and up reach only EventTrigger components, while the engine's event
            // system also calls any other component that implements the pointer down, up and drag
            // handler interfaces.
            Pointer<EventTrigger>(go, h => { h.OnPointerDown(new PointerEventData(null)); h.OnBeginDrag(new PointerEventData(null)); });
            if (Collides(go)) Message(go, "OnMouseDown");
        }

        static void Up()
        {
            if (pressed == null) return;
            GameObject go = pressed;
            pressed = null;
            Pointer<EventTrigger>(go, h => { h.OnPointerUp(new PointerEventData(null)); h.OnEndDrag(new PointerEventData(null)); });
            if (go.activeInHierarchy) Message(go, "OnMouseUp");
        }

        /// <summary>Each frame before Update: OnMouseOver on the hovered object, OnMouseDrag on the pressed one.</summary>
        internal static void PointerFrame()
        {
            if (Collides(hovered)) Message(hovered, "OnMouseOver");
            if (pressed != null && pressed.activeInHierarchy)
            {
                Pointer<EventTrigger>(pressed, h => h.OnDrag(new PointerEventData(null)));
                if (Collides(pressed)) Message(pressed, "OnMouseDrag");
            }
        }

        /// <summary>Prints what a named object (or asset) and everything under it displays.</summary>
        static void Show(string name)
        {
            if (name.StartsWith("\"")) name = name.Trim('"');
            if (name == "Cursor")
            {
                Console.WriteLine("[show] Cursor visible=" + Cursor.visible);
                return;
            }
            GameObject go = Player.FindPath(name, true);
            if (go == null)
            {
                var mixer = Player.Assets.OfType<Audio.AudioMixer>().FirstOrDefault(a => a.name == name);
                Console.WriteLine("[show] " + name + (mixer == null ? " not found" : " " + mixer.Describe()));
                return;
            }
            ShowTree(go, "");
        }

        static void ShowTree(GameObject go, string path)
        {
            path += go.name;
            Console.WriteLine("[show] " + path + " active=" + go.activeSelf + " inHierarchy=" + go.activeInHierarchy);
            foreach (var c in go.components.Where(c => !c.destroyed))
            {
                string d = c.Describe();
                if (d != null) Console.WriteLine("[show]   " + d.Replace("\n", "\\n"));
            }
            foreach (Transform child in go.transform.children.ToList()) ShowTree(child.gameObject, path + "/");
        }
    }
}
