using System;
using System.Collections.Generic;
using System.Linq;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Translators;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>A field of the device (GallaVia) or the desktop application, equal by id.</summary>
    public class SynchField : IComparable
    {
        public string Id { get; private set; }
        public string Name { get; private set; }

        /// <summary>A mandatory field: its mapping cannot be dropped.</summary>
        public bool IsPrimary { get; private set; }

        internal SynchField(Field field)
        {
            Id = field.Id;
            Name = field.Name;
            IsPrimary = ((uint)field.Flags & (uint)FieldFlags.Mandatory) != 0;
        }

        private SynchField(string name)
        {
            Id = string.Empty;
            Name = name;
        }

        /// <summary>A field that stands for no field (for example "None" in a choice list).</summary>
        public static SynchField CreateDummyField(string name)
        {
            return new SynchField(name);
        }

        public override bool Equals(object obj)
        {
            SynchField other = obj as SynchField;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            SynchField other = obj as SynchField;
            return string.Compare(Name, other == null ? string.Empty : other.Name, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Which device field syncs with which desktop field for one category's contract (the device is
    /// the contract's default application). Changes go to the engine's mapping at once and are
    /// kept by CommitChanges or dropped by CancelChanges. Every call runs on the engine thread.
    /// </summary>
    public class SynchFieldMapping
    {
        private readonly SynchEngine _engine;
        private FieldMapping _mapping;
        private readonly List<SynchField> _gallaViaFields = new List<SynchField>();
        private readonly List<SynchField> _desktopFields = new List<SynchField>();

        internal SynchFieldMapping(SynchConfigurationBase configuration, SynchEngine engine, SynchProfile profile)
        {
            _engine = engine;
            _engine.EnqueueTaskSynchronous(delegate
            {
                _mapping = SyncObject.Instance.GetFieldMapping(profile.GetContract(configuration.Component), 5, false);
                if (_mapping == null)
                {
                    throw new InvalidOperationException("No field mapping for " + configuration.Component);
                }
                foreach (Field field in (List<Field>)_mapping.DefaultFieldsList.GetFieldList())
                    _gallaViaFields.Add(new SynchField(field));
                foreach (Field field in (List<Field>)_mapping.OtherFieldsList.GetFieldList())
                    _desktopFields.Add(new SynchField(field));
            });
        }

        public IEnumerable<SynchField> AllGallaViaFields
        {
            get { return _gallaViaFields; }
        }

        /// <summary>Each mapped device field with the desktop field it is linked to.</summary>
        public Dictionary<SynchField, SynchField> CurrentlyMappedFieldsGallaViaToDesktop
        {
            get
            {
                Dictionary<SynchField, SynchField> mapped = new Dictionary<SynchField, SynchField>();
                _engine.EnqueueTaskSynchronous(delegate
                {
                    foreach (SynchField gallaViaField in _gallaViaFields)
                    {
                        SynchField desktopField = _desktopFields.FirstOrDefault(d => _mapping.FieldsAreLinked(gallaViaField.Id, d.Id));
                        if (desktopField != null)
                            mapped.Add(gallaViaField, desktopField);
                    }
                });
                return mapped;
            }
        }

        /// <summary>The desktop fields not linked yet that the device field may be linked to.</summary>
        public IEnumerable<SynchField> GetAvailableFieldsForMapping(SynchField gallaViaField)
        {
            List<SynchField> available = new List<SynchField>();
            _engine.EnqueueTaskSynchronous(delegate
            {
                available.AddRange(_desktopFields.Where(d => _mapping.GetOtherFieldLinkCount(d.Id) == 0 && _mapping.LinkIsValid(gallaViaField.Id, d.Id)));
            });
            return available;
        }

        /// <summary>Links the device field to the desktop field instead of what it was linked to.</summary>
        public bool AddOrUpdateMapping(SynchField gallaViaField, SynchField desktopField)
        {
            bool result = false;
            _engine.EnqueueTaskSynchronous(delegate
            {
                Unlink(gallaViaField);
                result = _mapping.CreateLink(gallaViaField.Id, desktopField.Id);
            });
            return result;
        }

        public bool RemoveMapping(SynchField gallaViaField)
        {
            bool result = false;
            _engine.EnqueueTaskSynchronous(delegate { result = Unlink(gallaViaField); });
            return result;
        }

        private bool Unlink(SynchField gallaViaField)
        {
            bool result = true;
            foreach (SynchField desktopField in _desktopFields.Where(d => _mapping.FieldsAreLinked(gallaViaField.Id, d.Id)).ToList())
                result &= _mapping.RemoveLink(gallaViaField.Id, desktopField.Id);
            return result;
        }

        /// <summary>Back to the translators' default mapping.</summary>
        public void ResetFieldMappings()
        {
            _engine.EnqueueTaskSynchronous(delegate { _mapping.LoadDefaultMapping(); });
        }

        public void CancelChanges()
        {
            _engine.EnqueueTaskSynchronous(delegate { _mapping.RestoreCurrentMapping(); });
        }

        public void CommitChanges()
        {
            _engine.EnqueueTaskSynchronous(delegate { _mapping.SaveMapping(); });
        }
    }
}
