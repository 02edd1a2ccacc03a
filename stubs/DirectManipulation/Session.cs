// Stand-in for the host program's direct-manipulation services (sessions that keep values by key, localized strings), written from the calls in src/.
using System;
using System.Collections.Generic;

namespace Tekla.BIM.DirectManipulation.Services.Session
{
    public partial interface ISession : IDisposable
    {
        ISession OpenContext(string name);
    }

    /// <summary>
    /// The host's session: values kept by key for as long as the host runs. Contexts opened by name share their
    /// values; a started value is applied at once, read from its getter by a later Start of its key (one getter
    /// per key) and saved again when the context is disposed.
    /// </summary>
    public partial class Session : ISession
    {
        private static readonly Dictionary<string, Session> Contexts = new Dictionary<string, Session>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Func<object>> getters = new Dictionary<string, Func<object>>();

        public static Session Global { get; } = new Session();

        public ISession OpenContext(string name)
        {
            if (!Contexts.TryGetValue(name, out var context))
            {
                Contexts[name] = context = new Session();
            }
            return context;
        }

        public bool Load<T>(string key, out T value)
        {
            if (values.TryGetValue(key, out var stored) && stored is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }

        public void Save<T>(string key, T value) => values[key] = value;

        public void Start<T>(string key, Action<T> setter, Func<T> getter)
        {
            if (getters.TryGetValue(key, out var started))
            {
                Save(key, started());
            }
            if (Load(key, out T value))
            {
                setter(value);
            }
            getters[key] = () => getter();
        }

        public void Dispose()
        {
            foreach (var started in getters)
            {
                Save(started.Key, started.Value());
            }
            getters.Clear();
        }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Localization
{
    /// <summary>A localized string: the stand-in host has no translations, so it gives its key.</summary>
    public partial struct LocalizedString
    {
        public LocalizedString(string key) { Key = key; }

        public string Key { get; }

        public string ToLocalString() => Key;

        public static implicit operator LocalizedString(string key) => new LocalizedString(key);

        public override string ToString() => Key;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class LocalizationAttribute : Attribute
    {
        public LocalizationAttribute(params string[] files) { Files = files; }

        public string[] Files { get; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Controls
{
    public partial interface IControlsGroup
    {
    }
}
