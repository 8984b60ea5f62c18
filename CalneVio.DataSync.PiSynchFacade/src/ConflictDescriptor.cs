using System.Collections.Generic;
using System.Linq;
using iAnywhere.SyncApi.SyncActions;
using Options = iAnywhere.SyncApi.SyncActions.Conflict.eConflictResolutionOptions;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// One conflict of a sync: the device record and the desktop record (either may be missing), the
    /// fields in conflict, and the resolution chosen for it. A one-way direction offers only the
    /// resolutions that leave the device (FromGallaVia) or the desktop (ToGallaVia) untouched.
    /// </summary>
    public class ConflictDescriptor
    {
        /// <summary>One conflicting field with its value on each side.</summary>
        public class ConflictRowDescription
        {
            public string FieldName { get; internal set; }
            public string FieldValueDevice { get; internal set; }
            public string FieldValueDesktop { get; internal set; }

            public override string ToString()
            {
                return string.Format("{0}: device \"{1}\", desktop \"{2}\"", FieldName, FieldValueDevice, FieldValueDesktop);
            }
        }

        private readonly Conflict _conflict;
        private readonly SyncPreviewRecord _deviceRecord;
        private readonly SyncPreviewRecord _desktopRecord;
        private readonly SynchDirection _direction;
        private TorroraResolutionOptions? _selected;

        internal ConflictDescriptor(Conflict conflict, SyncPreviewRecord deviceRecord, SyncPreviewRecord desktopRecord, SynchEngine engine, SynchDirection direction)
        {
            _conflict = conflict;
            _deviceRecord = deviceRecord;
            _desktopRecord = desktopRecord;
            _direction = direction;
            SyncPreviewRecord record = deviceRecord ?? desktopRecord;
            AssociatedPiCategory = PiCategoryHelper.GetPiCategory(record.SyncPreviewContract.Contract.SyncAppType);
            DisplayName = new SyncStatusRecord(record, deviceRecord != null ? SyncStatusRecord.RecordLocation.Device : SyncStatusRecord.RecordLocation.Desktop).Item;
        }

        public PiCategory AssociatedPiCategory { get; private set; }

        /// <summary>The record's key fields.</summary>
        public string DisplayName { get; private set; }

        /// <summary>The conflicting fields of both records, matched by field name.</summary>
        public IEnumerable<ConflictRowDescription> ConflictingFields
        {
            get
            {
                List<ConflictRowDescription> rows = new List<ConflictRowDescription>();
                foreach (SyncPreviewRecord.RecordField deviceField in ConflictedFields(_deviceRecord))
                {
                    rows.Add(new ConflictRowDescription { FieldName = deviceField.Name, FieldValueDevice = deviceField.Value, FieldValueDesktop = string.Empty });
                }
                foreach (SyncPreviewRecord.RecordField desktopField in ConflictedFields(_desktopRecord))
                {
                    ConflictRowDescription row = rows.FirstOrDefault(r => r.FieldName == desktopField.Name);
                    if (row == null)
                        rows.Add(new ConflictRowDescription { FieldName = desktopField.Name, FieldValueDevice = string.Empty, FieldValueDesktop = desktopField.Value });
                    else
                        row.FieldValueDesktop = desktopField.Value;
                }
                return rows;
            }
        }

        private static IEnumerable<SyncPreviewRecord.RecordField> ConflictedFields(SyncPreviewRecord record)
        {
            return record == null ? Enumerable.Empty<SyncPreviewRecord.RecordField>() : record.Fields.Where(f => f.IsConflicted);
        }

        /// <summary>The resolutions the engine offers for this conflict that the direction allows.</summary>
        public IEnumerable<TorroraResolutionOptions> GetResolutionOptions()
        {
            List<Options> offered = new List<Options>((List<Options>)_conflict.GetResolutionOptionsForApp1());
            offered.AddRange((List<Options>)_conflict.GetResolutionOptionsForApp2());
            foreach (TorroraResolutionOptions option in new[] { TorroraResolutionOptions.CopyBoth, TorroraResolutionOptions.ExcludeFromSync, TorroraResolutionOptions.DeviceWins, TorroraResolutionOptions.DesktopWins })
            {
                bool allowed = _direction == SynchDirection.TwoWay || option == TorroraResolutionOptions.ExcludeFromSync
                    || (option == TorroraResolutionOptions.DeviceWins && _direction == SynchDirection.FromGallaVia)
                    || (option == TorroraResolutionOptions.DesktopWins && _direction == SynchDirection.ToGallaVia);
                if (allowed && offered.Contains(ToEngineOption(option)))
                {
                    yield return option;
                }
            }
        }

        /// <summary>The chosen resolution, else the first one offered; setting it hands it to the engine.</summary>
        public TorroraResolutionOptions SelectedOrDefaultResolutionOption
        {
            get { return _selected ?? GetResolutionOptions().DefaultIfEmpty(TorroraResolutionOptions.ExcludeFromSync).First(); }
            set
            {
                _selected = value;
                Options engineOption = ToEngineOption(value);
                _conflict.SetResolutionActionForApp1(engineOption);
                _conflict.SetResolutionActionForApp2(engineOption);
            }
        }

        /// <summary>
        /// The engine action for a resolution: the winning side overwrites the other record, or adds
        /// or removes it where only one side still has the record.
        /// </summary>
        private Options ToEngineOption(TorroraResolutionOptions option)
        {
            switch (option)
            {
                case TorroraResolutionOptions.CopyBoth:
                    return Options.ActionCopyBoth;
                case TorroraResolutionOptions.DeviceWins:
                    return _deviceRecord == null ? Options.RemoveFromPim : _desktopRecord == null ? Options.AddToPIM : Options.OverWritePim;
                case TorroraResolutionOptions.DesktopWins:
                    return _desktopRecord == null ? Options.RemoveFromDevice : _deviceRecord == null ? Options.AddToDevice : Options.OverWriteDevice;
                default:
                    return Options.ActionIgnore;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} conflict \"{1}\" ({2})", AssociatedPiCategory, DisplayName, _conflict);
        }
    }
}
