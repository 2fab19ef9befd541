// Stand-in for the WibuKey runtime's COM library WIBUKEYLib (the USB key device), which does not
// exist here. The connected boxes come from the JSON file named by the environment variable
// WIBUKEY_BOXES, read at each new Wibukey(): [{"Serial":"9-1000001","Entries":{"1":"893:A00000"}}]
// with up to 10 entries (slot = firm code : user code in hex). Updates are written back to the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WIBUKEYLib
{
    /// <summary>
    /// Simulates the key device with boxes held by one Wibukey, whose box cursor, entry cursor and
    /// attached box are shared by the Subsystem, WibuBox, BoxEntry and RemoteProgramming objects it
    /// creates, so moving one changes what the others report. BoxEntry reads a slot's firm code as
    /// decimal and its user code as hex. Failures set LastErrorCode and LastErrorText rather than
    /// throwing. RemoteProgramming attaches to the box under the cursor. Create replaces all boxes
    /// with the one parsed from OriginalContextData. Modify sets or removes slots of the attached
    /// box, then saves the list to the file unless WkBoxSimUsed is set or no file is named.
    /// </summary>
    public class Box
    {
        public string Serial { get; set; }
        public SortedDictionary<int, string> Entries { get; set; } = new SortedDictionary<int, string>();

        public string ToContext()
            => string.Join(" ", new[] { Serial }.Concat(Entries.Select(e => e.Key + "=" + e.Value)));

        /// <summary>Reads "serial slot=fc:uc ..."; throws FormatException on anything else.</summary>
        public static Box FromContext(string context)
        {
            var parts = (context ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) throw new FormatException("Empty context data");
            var box = new Box { Serial = parts[0] };
            foreach (var part in parts.Skip(1))
            {
                var slot = part.Split('=');
                box.Entries[int.Parse(slot[0])] = slot[1];
            }
            return box;
        }
    }

    public class Wibukey
    {
        private const string BoxesVariable = "WIBUKEY_BOXES";
        internal List<Box> Boxes;
        internal int BoxCursor;
        internal int EntryCursor;
        internal Box Attached;

        public int LastErrorCode { get; internal set; }
        public string LastErrorText { get; internal set; } = "";
        public bool WkBoxSimUsed { get; set; }
        public Subsystem UsedSubsystem { get; }
        public WibuBox UsedWibuBox { get; }
        public BoxEntry UsedBoxEntry { get; }
        public RemoteProgramming UsedRemoteProgramming { get; }

        public Wibukey()
        {
            var path = Environment.GetEnvironmentVariable(BoxesVariable);
            Boxes = !string.IsNullOrEmpty(path) && File.Exists(path)
                ? JsonSerializer.Deserialize<List<Box>>(File.ReadAllText(path)) ?? new List<Box>()
                : new List<Box>();
            UsedSubsystem = new Subsystem(this);
            UsedWibuBox = new WibuBox(this);
            UsedBoxEntry = new BoxEntry(this);
            UsedRemoteProgramming = new RemoteProgramming(this);
        }

        internal Box CurrentBox => BoxCursor >= 0 && BoxCursor < Boxes.Count ? Boxes[BoxCursor] : null;

        internal void SetError(int code, string text)
        {
            LastErrorCode = code;
            LastErrorText = text;
        }

        internal void Save()
        {
            var path = Environment.GetEnvironmentVariable(BoxesVariable);
            if (!WkBoxSimUsed && !string.IsNullOrEmpty(path))
                File.WriteAllText(path, JsonSerializer.Serialize(Boxes));
        }
    }

    public class Subsystem
    {
        private readonly Wibukey key;
        internal Subsystem(Wibukey key) { this.key = key; }

        public int MoveType { get; set; }
        public bool BOF { get; private set; } = true;
        public void MoveFirst() => BOF = key.Boxes.Count == 0;
        public void Select() { }
    }

    public class WibuBox
    {
        private readonly Wibukey key;
        internal WibuBox(Wibukey key) { this.key = key; }

        public int ConfigurationFlags { get; set; }
        public bool BOF => key.Boxes.Count == 0;
        public bool EOF => key.BoxCursor >= key.Boxes.Count;
        public int Index => key.BoxCursor + 1;
        public string SerialText => key.CurrentBox?.Serial ?? "";

        public void MoveFirst() => key.BoxCursor = 0;
        public void MoveNext() => key.BoxCursor = Math.Min(key.BoxCursor + 1, key.Boxes.Count);
        public void SetConfiguration() { }
    }

    /// <summary>
    /// Walks the entries of all boxes: past a box's last entry the walk, and the box cursor with
    /// it, goes on to the next box's first entry.
    /// </summary>
    public class BoxEntry
    {
        private readonly Wibukey key;
        internal BoxEntry(Wibukey key) { this.key = key; }

        public int MoveType { get; set; }
        public bool BOF => key.Boxes.Count == 0;
        public bool EOF => key.CurrentBox == null || key.EntryCursor >= key.CurrentBox.Entries.Count;

        private KeyValuePair<int, string> Current => key.CurrentBox.Entries.ElementAt(key.EntryCursor);
        public int Index => Current.Key;
        public int FirmCode => int.Parse(Current.Value.Split(':')[0]);
        public int UserCode => int.Parse(Current.Value.Split(':')[1], NumberStyles.HexNumber);

        public void MoveFirst() => key.EntryCursor = 0;

        public void MoveNext()
        {
            if (EOF) return;
            key.EntryCursor++;
            if (key.EntryCursor >= key.CurrentBox.Entries.Count)
            {
                key.BoxCursor++;
                key.EntryCursor = 0;
            }
        }
    }

    public class RemoteProgramming
    {
        private readonly Wibukey key;
        internal RemoteProgramming(Wibukey key) { this.key = key; }

        public string Name { get; set; }
        public bool ModifiedContextComments { get; set; }
        public bool ModifyUpdateComments { get; set; }
        public string OriginalContextData { get; set; }
        public string ModifyUpdateData { get; set; }
        public string ModifiedContextData => key.Attached?.ToContext() ?? "";

        /// <summary>Attaches to the box under the box cursor.</summary>
        public void AttachToWibuBox(int box)
        {
            key.Attached = key.CurrentBox;
            if (key.Attached == null) key.SetError(1, "No box to attach to");
        }

        /// <summary>Simulation: the one box is the one the original context describes.</summary>
        public void Create()
        {
            key.Boxes = new List<Box>();
            try
            {
                key.Boxes.Add(Box.FromContext(OriginalContextData));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                key.SetError(2, "Invalid context data: " + e.Message);
            }
        }

        /// <summary>Applies "serial slot=fc:uc slot=- ..." to the attached box; '-' clears a slot.</summary>
        public void Modify()
        {
            if (string.IsNullOrWhiteSpace(ModifyUpdateData)) return;
            Box update;
            try
            {
                update = Box.FromContext(ModifyUpdateData);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                key.SetError(3, "Invalid update data: " + e.Message);
                return;
            }
            if (key.Attached == null || update.Serial != key.Attached.Serial)
            {
                key.SetError(4, "The update is not for the attached box (" + update.Serial + ")");
                return;
            }
            foreach (var entry in update.Entries)
            {
                if (entry.Value == "-") key.Attached.Entries.Remove(entry.Key);
                else key.Attached.Entries[entry.Key] = entry.Value;
            }
            key.Save();
        }

        public void Detach() => key.Attached = null;
        public void Destroy() { }
    }
}
