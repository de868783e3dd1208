/*
 * Defines plain data classes for the entries in an installer manifest. Each class derives from
 * ManifestEntry and overrides GetName with text from a BindingMetadata.Messages call.
 * ArchiveEntry, RecordNode and ContainerBase hold lists of other entries, and the leaf classes
 * hold only strings. Each ToString builds a one-line summary from message text and field values:
 * the container classes report how many items they hold, and the entries with content show at most
 * its first 30 characters. Defaults are set when an object is constructed, and no call order is
 * required.
 */
using System;
using System.Collections.Generic;
using App.Notifications;

namespace App.Installer
{
    /// <summary>
    /// Groups any kind of ManifestEntry under one title. It starts enabled, and its header starts
    /// as message text rather than empty.
    /// </summary>
    public class ArchiveEntry : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nkp();

        public string GetTitle() => _title;
        public void SetTitle(string value) => _title = value;

        private string _title = "";

        public bool IsEnabled() => _enabled;
        public void SetEnabled(bool value) => _enabled = value;

        /// <summary>
        /// Starts as true, whereas RecordNode._enabled starts as false.
        /// </summary>
        private bool _enabled = true;

        public string GetHeader() => _header;
        public void SetHeader(string value) => _header = value;

        private string _header = BindingMetadata.Messages.lbq();

        /// <summary>
        /// Returns the stored list itself, not a copy, so adding to it changes this entry and the
        /// count that ToString reports.
        /// </summary>
        public List<ManifestEntry> GetEntries() => _entries;
        /// <summary>
        /// Replaces the list reference; if null is passed, ToString throws when it reads Count.
        /// </summary>
        public void SetEntries(List<ManifestEntry> value) => _entries = value;

        private List<ManifestEntry> _entries = new List<ManifestEntry>();

        public override string ToString()
        {
            // Counts only direct entries: three nested entries give 3, whatever those entries
            // contain.
            return $"{BindingMetadata.Messages.nkq()}{GetTitle()}{BindingMetadata.Messages.kqd()}{GetEntries().Count}{BindingMetadata.Messages.nkr()}";
        }
    }

    /// <summary>
    /// Pairs a source string with a target string.
    /// </summary>
    public class BinaryFileEntry : ManifestEntry
    {
        /// <summary>
        /// Returns the same text as LineAppendOperation.GetName, so the name alone does not tell
        /// these two types apart.
        /// </summary>
        public override string GetName() => BindingMetadata.Messages.nks();

        public string GetSource() => _source;
        public void SetSource(string value) => _source = value;

        private string _source = "";

        public string GetTarget() => _target;
        public void SetTarget(string value) => _target = value;

        private string _target = "";

        public override string ToString()
        {
            // Built with the + operator, so a null source or target prints as nothing instead of
            // throwing.
            return BindingMetadata.Messages.kwa() + GetSource() + BindingMetadata.Messages.kvz() + GetTarget();
        }
    }

    public class DeleteFileEntry : ManifestEntry
    {
        /// <summary>
        /// Uses the same message call as CallEntry.GetName, so both types report equal names.
        /// </summary>
        public override string GetName() => BindingMetadata.Messages.nkt();

        public string GetPath() => _path;
        public void SetPath(string value) => _path = value;

        private string _path = "";

        public override string ToString()
        {
            return BindingMetadata.Messages.kxf() + GetPath();
        }
    }

    /// <summary>
    /// Keeps four kinds of child operation under one title, each kind in its own list.
    /// </summary>
    public class RecordNode : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nku();

        public string GetTitle() => _title;
        public void SetTitle(string value) => _title = value;

        private string _title = "";

        public bool IsEnabled() => _enabled;
        public void SetEnabled(bool value) => _enabled = value;

        /// <summary>
        /// Starts as false, unlike ArchiveEntry.
        /// </summary>
        private bool _enabled;

        public List<ChildEntry> GetChildren() => _children;
        public void SetChildren(List<ChildEntry> value) => _children = value;

        private List<ChildEntry> _children = new List<ChildEntry>();

        public List<EventEntry> GetEvents() => _events;
        public void SetEvents(List<EventEntry> value) => _events = value;

        private List<EventEntry> _events = new List<EventEntry>();

        public List<LineAppendOperation> GetLineAppends() => _lineAppends;
        public void SetLineAppends(List<LineAppendOperation> value) => _lineAppends = value;

        private List<LineAppendOperation> _lineAppends = new List<LineAppendOperation>();

        public List<CallEntry> GetCalls() => _calls;
        public void SetCalls(List<CallEntry> value) => _calls = value;

        private List<CallEntry> _calls = new List<CallEntry>();

        public override string ToString()
        {
            // Sums all four lists: 2 children, 1 event, 0 line appends and 3 calls give 6. This
            // throws if any of the lists has been set to null.
            int total = GetChildren().Count + GetEvents().Count + GetLineAppends().Count + GetCalls().Count;
            return $"{BindingMetadata.Messages.nkv()}{GetTitle()}{BindingMetadata.Messages.kqd()}{total}{BindingMetadata.Messages.nkw()}";
        }
    }

    public class ChildEntry : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nkx();

        public string GetCategory() => _category;
        public void SetCategory(string value) => _category = value;

        /// <summary>
        /// The category and the mode start as message text, while the key and the content start
        /// empty.
        /// </summary>
        private string _category = BindingMetadata.Messages.lbw();

        public string GetKey() => _key;
        public void SetKey(string value) => _key = value;

        private string _key = "";

        public string GetMode() => _mode;
        public void SetMode(string value) => _mode = value;

        private string _mode = BindingMetadata.Messages.kym();

        public string GetContent() => _content;
        public void SetContent(string value) => _content = value;

        private string _content = "";

        public override string ToString()
        {
            // Takes at most the first 30 characters: content of 45 characters gives 30, content of
            // 10 gives all 10, and empty content gives an empty preview. Null content throws here.
            string preview = GetContent().Substring(0, Math.Min(30, GetContent().Length));
            return $"{BindingMetadata.Messages.nky()}{GetCategory()}{BindingMetadata.Messages.nkz()}{GetKey()}{BindingMetadata.Messages.kpx()}{preview}{BindingMetadata.Messages.kvn()}";
        }
    }

    public class EventEntry : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nla();

        public string GetTarget() => _target;
        public void SetTarget(string value) => _target = value;

        private string _target = "";

        public string GetMode() => _mode;
        public void SetMode(string value) => _mode = value;

        /// <summary>
        /// Same default as CallEntry._mode, since both come from Messages.lca().
        /// </summary>
        private string _mode = BindingMetadata.Messages.lca();

        public string GetContent() => _content;
        public void SetContent(string value) => _content = value;

        private string _content = "";

        public override string ToString()
        {
            string preview = GetContent().Substring(0, Math.Min(30, GetContent().Length));
            // Unlike ChildEntry, places the mode between the target and the preview.
            return $"{BindingMetadata.Messages.nlb()}{GetTarget()}{BindingMetadata.Messages.kpq()}{GetMode()}{BindingMetadata.Messages.kpt()}{preview}{BindingMetadata.Messages.kvn()}";
        }
    }

    public class CallEntry : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nkt();

        public string GetMode() => _mode;
        public void SetMode(string value) => _mode = value;

        private string _mode = BindingMetadata.Messages.lca();

        public string GetContent() => _content;
        public void SetContent(string value) => _content = value;

        private string _content = "";

        public override string ToString()
        {
            string preview = GetContent().Substring(0, Math.Min(30, GetContent().Length));
            return $"{BindingMetadata.Messages.nlc()}{GetMode()}{BindingMetadata.Messages.kpt()}{preview}{BindingMetadata.Messages.kvn()}";
        }
    }

    public class LineAppendOperation : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nks();

        public string GetContent() => _content;
        public void SetContent(string value) => _content = value;

        private string _content = "";

        public override string ToString()
        {
            // Uses the same 30-character preview as the other entries that hold content, with the
            // limit written inline.
            return BindingMetadata.Messages.nld() + GetContent().Substring(0, Math.Min(30, GetContent().Length)) + BindingMetadata.Messages.kvn();
        }
    }

    /// <summary>
    /// Keeps property entries, event nodes and value items under one title, in three separate
    /// lists.
    /// </summary>
    public class ContainerBase : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nle();

        public string GetTitle() => _title;
        public void SetTitle(string value) => _title = value;

        private string _title = "";

        public List<PropertyEntry> GetProperties() => _properties;
        public void SetProperties(List<PropertyEntry> value) => _properties = value;

        private List<PropertyEntry> _properties = new List<PropertyEntry>();

        public List<EventNode> GetEventNodes() => _eventNodes;
        public void SetEventNodes(List<EventNode> value) => _eventNodes = value;

        private List<EventNode> _eventNodes = new List<EventNode>();

        public List<ValueItem> GetValues() => _values;
        public void SetValues(List<ValueItem> value) => _values = value;

        private List<ValueItem> _values = new List<ValueItem>();

        public override string ToString()
        {
            // Counts the three lists: 4 properties, 2 event nodes and 1 value give 7.
            int total = GetProperties().Count + GetEventNodes().Count + GetValues().Count;
            return $"{BindingMetadata.Messages.nlf()}{GetTitle()}{BindingMetadata.Messages.kqd()}{total}{BindingMetadata.Messages.nkw()}";
        }
    }

    public class PropertyEntry : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nlg();

        public string GetKey() => _key;
        public void SetKey(string value) => _key = value;

        private string _key = "";

        /// <summary>
        /// Pairs with SetType. Calling GetType() on a PropertyEntry still returns its runtime
        /// System.Type.
        /// </summary>
        public string GetType_() => _type;
        public void SetType(string value) => _type = value;

        /// <summary>
        /// The type starts as message text, while the key and the value start empty.
        /// </summary>
        private string _type = BindingMetadata.Messages.lcd();

        public string GetValue() => _value;
        public void SetValue(string value) => _value = value;

        private string _value = "";

        public override string ToString()
        {
            // Shows only the key; the type and the value are left out of the summary.
            return BindingMetadata.Messages.nlh() + GetKey();
        }
    }

    public class EventNode : ManifestEntry
    {
        public override string GetName() => BindingMetadata.Messages.nli();

        public string GetKey() => _key;
        public void SetKey(string value) => _key = value;

        private string _key = "";

        public string GetValue() => _value;
        public void SetValue(string value) => _value = value;

        private string _value = "";

        public override string ToString()
        {
            // As in PropertyEntry, only the key is shown.
            return BindingMetadata.Messages.nlj() + GetKey();
        }
    }
}
