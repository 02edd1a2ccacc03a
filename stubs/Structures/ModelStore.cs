// Stand-in for the host program's model: an in-memory store that keeps each object's state by identifier.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Tekla.Structures.Model
{
    public partial class Identifier
    {
        public Identifier() { }
        public Identifier(int id) { ID = id; }

        public int ID { get; set; }
        public Guid GUID { get; set; }

        public bool IsValid() => ID > 0;

        public override bool Equals(object obj) => obj is Identifier other && other.ID == ID;
        public override int GetHashCode() => ID;
        public override string ToString() => ID.ToString();
    }

    /// <summary>The one model of the running host: every Model instance sees the same objects.</summary>
    internal static class ModelStore
    {
        private static int lastId;

        internal static readonly Dictionary<int, ModelObject> Objects = new Dictionary<int, ModelObject>();

        internal static readonly List<string> Commits = new List<string>();

        internal static int NewId() => ++lastId;

        /// <summary>Copies the fields of an object, and of the lists and objects that it holds.</summary>
        internal static T DeepCopy<T>(T source) => (T)Copy(source);

        private static object Copy(object source)
        {
            if (source == null) return null;
            var type = source.GetType();
            if (type.IsPrimitive || type.IsEnum || source is string || source is Delegate || type.Assembly != typeof(ModelStore).Assembly && !(source is IList))
            {
                return source;
            }
            if (source is Array array)
            {
                var copy = (Array)array.Clone();
                for (var i = 0; i < copy.Length; i++) copy.SetValue(Copy(array.GetValue(i)), i);
                return copy;
            }
            if (source is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Copy(item));
                return copy;
            }
            var result = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            CopyFields(source, result);
            return result;
        }

        internal static void CopyFields(object source, object target)
        {
            for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, Copy(field.GetValue(source)));
                }
            }
        }
    }

    public abstract partial class ModelObject
    {
        public Identifier Identifier { get; set; } = new Identifier();

        public virtual bool Insert()
        {
            OnWriting();
            Identifier = new Identifier(ModelStore.NewId()) { GUID = Guid.NewGuid() };
            ModelStore.Objects[Identifier.ID] = WorkPlaneCoordinates.ToGlobal(ModelStore.DeepCopy(this));
            return true;
        }

        public virtual bool Modify()
        {
            OnWriting();
            if (!ModelStore.Objects.ContainsKey(Identifier.ID)) return false;
            ModelStore.Objects[Identifier.ID] = WorkPlaneCoordinates.ToGlobal(ModelStore.DeepCopy(this));
            return true;
        }

        public virtual bool Select()
        {
            if (!ModelStore.Objects.TryGetValue(Identifier.ID, out var stored) || stored.GetType() != GetType()) return false;
            ModelStore.CopyFields(WorkPlaneCoordinates.ToLocal(ModelStore.DeepCopy(stored)), this);
            return true;
        }

        public virtual bool Delete() => ModelStore.Objects.Remove(Identifier.ID);

        /// <summary>Called as the object is inserted or modified, before it is stored in global coordinates.</summary>
        internal virtual void OnWriting()
        {
        }
    }

    public partial class Model
    {
        /// <summary>
        /// In this stub, committing only records the message and always returns true; in the host,
        /// it commits the pending changes so that they appear in the model.
        /// </summary>
        public bool CommitChanges(string message)
        {
            ModelStore.Commits.Add(message);
            return true;
        }

        /// <summary>The commands committed so far, oldest first.</summary>
        public static IReadOnlyList<string> CommittedCommands => ModelStore.Commits;

        public ModelObject SelectModelObject(Identifier identifier)
        {
            if (identifier == null || !ModelStore.Objects.TryGetValue(identifier.ID, out var stored)) return null;
            return WorkPlaneCoordinates.ToLocal(ModelStore.DeepCopy(stored));
        }
    }
}
