/*
 * Wraps a native final-status object from a sync run and exposes its per-element, per-application
 * counts, plus a record and field cursor, to COM and managed callers. Every member forwards to the
 * one native reference and turns any exception into a default (0, -1, false, null, an empty string
 * or a marker string), so callers cannot tell a failure from a real value. Record reading follows
 * an order: a MoveToFirst* or GoTo* call positions the native cursor, a MoveToNext* call advances
 * it, and the record checks and field walks then read that position. SyncStatusField keeps a
 * snapshot of one field's descriptive values but fetches its value live through its parent
 * SyncStatus. Dispose releases the native object, and from then on every member returns its
 * default.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
	/// <summary>
	/// Class to hold sync status.
	/// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(ISyncStatus))]
	public class SyncStatus : ISyncStatus, IDisposable
	{
		/// <summary>
		/// Holds the reference to the native object.
		/// </summary>
		private IRFinalStatusEx theFinalStatusObject;

		// An SyncStatus cannot be created from managed code, only from an IRFinalStatus object.
		/// <summary>
		/// Constructor.
		/// </summary>
		internal SyncStatus(IRFinalStatusEx finalStatus)
		{
			// The native object is held, not copied; Dispose releases it and nulls this field,
			// after which every member below hits a null reference, catches it and returns its
			// default.
			theFinalStatusObject = finalStatus;
		}
		/// <summary>
		/// Get Profile ID that produced this status.
		/// </summary>
		/// <value>Value.</value>
		public int ProfileId
		{
			get
			{
				// Stays 0 when the native read throws, including after Dispose, so 0 also stands
				// for failure.
				int returnValue = 0;
				try
				{
					returnValue = theFinalStatusObject.ProfileId;
				}
				catch(Exception)
				{
				}
				return returnValue;
			}
		}
		/// <summary>
		/// Gets the Count of status elements.
		/// </summary>
		/// <value>Value.</value>
		public int StatusItemCount
		{
			get
			{
				// The ranged getters below read this property first, so each of their calls makes
				// two native calls; a failed read gives 0, which puts every index out of range.
				int returnValue = 0;
				try
				{
					returnValue = theFinalStatusObject.Count;
				}
				catch(Exception)
				{
				}
				return returnValue;
			}
		}
		
		/// <summary>
		/// Gets a single status element name from its position in the status vector.
		/// </summary>
		/// <param name="index">Index into the vector of translators</param>
		/// <returns>Name.</returns>
		public string GetAppName(int index, int appIndex)
		{
			// Only index is checked here; appIndex goes to the native call as given, and any
			// failure there lands in the catch. With 3 elements, index 3 returns null without
			// touching the native object.
			if(index < 0 || index >= StatusItemCount)
				return null;
			try
			{
				return theFinalStatusObject.get_AppNameAt(index, appIndex);
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Gets the count of All the New Counts from a single status element from its position in the contract vector.
		/// </summary>
		/// <param name="index">Index into the vector of translators</param>
		/// <param name="appIndex">Application to the retrieve counts for</param>
		/// <returns>Count.</returns>
		public int GetNewCount(int index, int appIndex)
		{
			// -1 marks both an index outside 0 to StatusItemCount-1 and a failed native call, so a
			// caller cannot tell the two apart. With 2 elements, index 2 or -1 returns -1 at once.
			if(index < 0 || index >= StatusItemCount)
				return -1;
			try
			{
				return theFinalStatusObject.get_NewCountAt(index, appIndex);
			}
			catch(Exception)
			{
			}
			return -1;
		}
		/// <summary>
		/// Gets the count of All the Modified Counts from a single status element from its position in the contract vector.
		/// </summary>
		/// <param name="index">Index into the vector of translators</param>
		/// <param name="appIndex">Application to the retrieve counts for</param>
		/// <returns>Count.</returns>
		public int GetModifiedCount(int index, int appIndex)
		{
			// Same guard and -1 result as GetNewCount, reading the modified count instead.
			if(index < 0 || index >= StatusItemCount)
				return -1;
			try
			{
				return theFinalStatusObject.get_ModCountAt(index, appIndex);
			}
			catch(Exception)
			{
			}
			return -1;
		}
		/// <summary>
		/// Gets the count of All the Deleted Counts from a single status element from its position in the contract vector.
		/// </summary>
		/// <param name="index">Index into the vector of translators</param>
		/// <param name="appIndex">Application to the retrieve counts for</param>
		/// <returns>Count.</returns>
		public int GetDeletedCount(int index, int appIndex)
		{
			// Same guard and -1 result, reading the deleted count.
			if(index < 0 || index >= StatusItemCount)
				return -1;
			try
			{
				return theFinalStatusObject.get_DelCountAt(index, appIndex);
			}
			catch(Exception)
			{
			}
			return -1;
		}

		/// <summary>
		/// Conflict count for one element and app, with the same range guard and -1 result.
		/// </summary>
		public int GetConflictCount(int index, int appIndex)
		{
			if(index < 0 || index >= StatusItemCount)
				return -1;
			try
			{
				return theFinalStatusObject.get_ConflictCountAt(index, appIndex);
			}
			catch(Exception)
			{
			}
			return -1;
		}

		/// <summary>
		/// Count of confirmed deletes, read the same way as the other counts.
		/// </summary>
		public int GetConfirmedDeleteCount(int index, int appIndex)
		{
			if(index < 0 || index >= StatusItemCount)
				return -1;
			try
			{
				return theFinalStatusObject.get_DelConfirmedCountAt(index, appIndex);
			}
			catch(Exception)
			{
			}
			return -1;
		}

		public int GetContractId(int index)
		{
			// Unlike the count getters there is no check against StatusItemCount here; the index
			// goes straight to the native call, and -1 comes back if it throws.
			int nResult = -1;

			try
			{
				nResult = theFinalStatusObject.GetContractIdAt(index);
			}
			catch (Exception )
			{
			}

			return nResult;
		}

		public int GetAppIdId(int index, int appIndex)
		{
			// No range check on either index; -1 is returned only if the native call throws.
			int nResult = -1;

			try
			{
				nResult = theFinalStatusObject.GetAppIdIdAt(index, appIndex);
			}
			catch (Exception )
			{
			}

			return nResult;
		}

		public int GetContractIndex(int contractId)
		{
			// Returns the position of contractId, or -1 when no position matches or the native
			// call throws.
			int nResult = -1;

			try
			{
				int nContractId = 0;
				int i = 0;
						
				// there can only be 5 contracts, so we loop 5 times
				// to determine the position of the one that we want.
				for (i = 0; i < 5; i++)
				{
					// Any exception ends the search with -1, even if a later position would have
					// matched. If the ids at positions 0 to 4 were 7, 9, 4, 9 and 2, asking for 9
					// returns 1, the lowest match.
					nContractId = theFinalStatusObject.GetContractIdAt(i);
					if (contractId == nContractId)
					{
						nResult = i;
						break;
					}
				}
			}
			catch (Exception )
			{
			}

			return nResult;
		}

		public int GetAppIndex(int index, int appId)
		{
			// Turns an app id back into the appIndex the other getters take, or -1 when there is
			// no match.
			int nResult = -1;

			try
			{
				int nAppId = 0;
				int i = 0;
						
				// there can only be 2 app ids, so we loop 2 times
				// to determine the position of the one that we want.
				for (i = 0; i < 2; i++)
				{
					// Only appIndex 0 and 1 are tried; if both hold appId, 0 wins, and a throw on
					// either leaves -1.
					nAppId = theFinalStatusObject.GetAppIdIdAt(index, i);
					if (appId == nAppId)
					{
						nResult = i;
						break;
					}
				}
			}
			catch (Exception )
			{
			}

			return nResult;
		}

		public bool HasRecordInfo()
		{
			bool functionReturnValue = false;
			try
			{
				// The native flag is an int and any nonzero value means true. A throw gives false,
				// and then every Move and GoTo method below does nothing and returns false.
				functionReturnValue = ! (0 == theFinalStatusObject.HasRecordInfo());
			}
			catch(Exception)
			{
			}

			return functionReturnValue;
		}

		public bool MoveToFirstNewRecord(int index, int appIndex)
		{
			bool bResult = false;

			// Shared gate for every cursor move; HasRecordInfo makes its own native call, so each
			// move costs two.
			if (!HasRecordInfo())
			{
				return bResult;
			}

			try
			{
				theFinalStatusObject.MoveToFirstNewRecord(index, appIndex);
				// True only means the native call did not throw; it does not report whether a
				// record was found at that position.
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToFirstModRecord(int index, int appIndex)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}

			try
			{
				theFinalStatusObject.MoveToFirstModRecord(index, appIndex);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToFirstDelRecord(int index, int appIndex)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}

			try
			{
				theFinalStatusObject.MoveToFirstDelRecord(index, appIndex);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToFirstActionDbRecord(int index, int appIndex)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}

			try
			{
				theFinalStatusObject.MoveToFirstActionDbRecord(index, appIndex);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToFirstMergeConflictDbRecord(int index, int appIndex)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}

			try
			{
				theFinalStatusObject.MoveToFirstMergeConflictDbRecord(index, appIndex);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToNextRecord()
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				// No index or app is passed, so which list this advances rests with the native
				// object's position from an earlier MoveToFirst* or GoTo* call.
				theFinalStatusObject.MoveToNextRecord();
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToFirstDiffDbRecord(int index, int appIndex)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			try
			{
				theFinalStatusObject.MoveToFirstDiffDbRecord(index, appIndex);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}

		public bool MoveToNexttDiffDbRecord()
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				// Pairs with MoveToFirstDiffDbRecord the way MoveToNextRecord pairs with the other
				// first-record moves.
				theFinalStatusObject.MoveToNextDiffDbRecord();
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
		
		public bool GoToNewRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				// Jumps to the record named by recordId in the given element and app; a recordId
				// the native object rejects shows up only as false.
				theFinalStatusObject.GoToNewRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
		
		public bool GoToModRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				theFinalStatusObject.GoToModRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
		
		public bool GoToDelRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				theFinalStatusObject.GoToDelRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
	
		public bool GoToActionDbRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				theFinalStatusObject.GoToActionDbRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
	
		public bool GoToMergeConflictDbRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				theFinalStatusObject.GoToMergeConflictDbRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
	
		public bool GoToDiffDbRecord(int index, int appIndex, string recordId)
		{
			bool bResult = false;

			if (!HasRecordInfo())
			{
				return bResult;
			}
			
			try
			{
				theFinalStatusObject.GoToDiffDbRecord(index, appIndex, recordId);
				bResult = true;
			}
			catch (Exception )
			{
			}

			return bResult;	
		}
	
		public string GetRecordId()
		{
			try
			{
				// Reads the id at the current cursor position; failure gives an empty string here,
				// whereas GetAppName gives null for a failure.
				return theFinalStatusObject.GetRecordId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}


		public string GetLinkedRecordId()
		{
			try
			{
				return theFinalStatusObject.GetLinkedRecordId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public int GetFieldCount()
		{
			int nResult = -1;

			try
			{
				// -1 stands for failure, so it stays apart from a real count of 0.
				nResult = theFinalStatusObject.GetFieldCount();
			}
			catch (Exception )
			{
			}

			return nResult;
		}
		
		public SyncStatusField GetFirstField()
		{
			SyncStatusField returnValue = null;

			try
			{
				// These locals are filled by the native call through ref; its int flags use zero
				// for false.
				string sFieldId = "";
				string sFullFieldName = "";
				string sLinkedFieldId = "";
				int bIsModel = 0;
				int bIsSummaryField = 0;
				int bIsConflicted = 0;
				string fieldType = "";
				int fieldFlags = 0;
				
				// The native ref order puts the summary flag before the model flag; the
				// constructor below takes summary first, and the native model flag becomes
				// IsModified.
				int bGotField = theFinalStatusObject.GetFirstFieldInformation(ref sFieldId, ref sFullFieldName, ref sLinkedFieldId, ref bIsSummaryField, ref bIsModel, ref bIsConflicted, ref fieldType, ref fieldFlags);
				// Zero means there is no field at this position and null is returned; a caller
				// calls GetFirstField once, then GetNextField until it gets null.
				if (bGotField != 0)
				{
                    returnValue = new SyncStatusField(this, sFullFieldName, sFieldId, sLinkedFieldId, (!(bIsSummaryField == 0)), !(bIsModel == 0), !(bIsConflicted == 0), fieldType, fieldFlags);
				}
			}
			catch (Exception )
			{
				// Only this field getter logs its exception; the other field getters return null
				// silently.
				SyncObject.Instance.SyncLog.Log(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.LogLevelUser, "Exception caught in SyncStatus.GetFirstField()");
			}

			return returnValue;
		}
		
		public SyncStatusField GetNextField()
		{
			SyncStatusField returnValue = null;

			try
			{
				string sFieldId = "";
				string sFullFieldName = "";
				string sLinkedFieldId = "";
				int bIsModel = 0;
				int bIsSummaryField = 0;
				int bIsConflicted = 0;
				int fieldFlags = 0;
				string fieldType = "";
				
				// Continues from the native field position set by GetFirstField or by the previous
				// GetNextField call.
				int bGotField = theFinalStatusObject.GetNextFieldInformation(ref sFieldId, ref sFullFieldName, ref sLinkedFieldId, ref bIsSummaryField, ref bIsModel, ref bIsConflicted, ref fieldType, ref fieldFlags);
				if (bGotField != 0)
				{
                    returnValue = new SyncStatusField(this, sFullFieldName, sFieldId, sLinkedFieldId, (!(bIsSummaryField == 0)), !(bIsModel == 0), !(bIsConflicted == 0), fieldType, fieldFlags);
				}
			}
			catch (Exception )
			{
			}

			return returnValue;
		}
		
		public SyncStatusField GetFirstUnmodifiedField()
		{
			SyncStatusField returnValue = null;

			try
			{
				string sFieldId = "";
				string sFullFieldName = "";
				string sLinkedFieldId = "";
				int bIsModel = 0;
				int bIsSummaryField = 0;
				int bIsConflicted = 0;
				string fieldType = "";
				int fieldFlags = 0;

				// Reads through the DiffDb field calls instead of the current-record ones, giving
				// a SyncStatusField of the same shape for that set of fields.
				int bGotField = theFinalStatusObject.GetFirstDiffDbFieldInformation(ref sFieldId, ref sFullFieldName, ref sLinkedFieldId, ref bIsSummaryField, ref bIsModel, ref bIsConflicted, ref fieldType, ref fieldFlags);
				if (bGotField != 0)
				{
                    returnValue = new SyncStatusField(this, sFullFieldName, sFieldId, sLinkedFieldId, (!(bIsSummaryField == 0)), !(bIsModel == 0), !(bIsConflicted == 0), fieldType, fieldFlags);
				}
			}
			catch (Exception )
			{
			}

			return returnValue;
		}
		
		public SyncStatusField GetNextUnmodifiedField()
		{
			SyncStatusField returnValue = null;

			try
			{
				string sFieldId = "";
				string sFullFieldName = "";
				string sLinkedFieldId = "";
				int bIsModel = 0;
				int bIsSummaryField = 0;
				int bIsConflicted = 0;
				int fieldFlags = 0;
				string fieldType = "";

				// Continues the DiffDb field walk started by GetFirstUnmodifiedField, and returns
				// null at the end or on failure.
				int bGotField = theFinalStatusObject.GetNextDiffDbFieldInformation(ref sFieldId, ref sFullFieldName, ref sLinkedFieldId, ref bIsSummaryField, ref bIsModel, ref bIsConflicted, ref fieldType, ref fieldFlags);
				if (bGotField != 0)
				{
                    returnValue = new SyncStatusField(this, sFullFieldName, sFieldId, sLinkedFieldId, (!(bIsSummaryField == 0)), !(bIsModel == 0), !(bIsConflicted == 0), fieldType, fieldFlags);
				}
			}
			catch (Exception )
			{
			}

			return returnValue;
		}
	
		public string GetFirstFieldName()
		{
			try
			{
				// An empty string stands for failure here, so a loop over GetNextFieldName that
				// stops on an empty string also stops at the first error.
				return theFinalStatusObject.GetFirstFieldName();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetNextFieldName()
		{
			try
			{
				return theFinalStatusObject.GetNextFieldName();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetFirstFieldId()
		{
			try
			{
				return theFinalStatusObject.GetFirstFieldId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetNextFieldId()
		{
			try
			{
				return theFinalStatusObject.GetNextFieldId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetFirstSummaryFieldName()
		{
			try
			{
				return theFinalStatusObject.GetFirstSummaryFieldName();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetNextSummaryFieldName()
		{
			try
			{
				return theFinalStatusObject.GetNextSummaryFieldName();
			}
			catch
			{
				// A bare catch also takes throws that are not Exception objects; the result is the
				// same empty string.
				return string.Empty;
			}
		}

		public string GetFirstSummaryFieldId()
		{
			try
			{
				return theFinalStatusObject.GetFirstSummaryFieldId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetNextSummaryFieldId()
		{
			try
			{
				return theFinalStatusObject.GetNextSummaryFieldId();
			}
			catch (Exception )
			{
				return string.Empty;
			}
		}

		public string GetFieldValue(string fieldId)
		{
			// Supplies the markers -null-, -empty- and -error-, so the three outcomes stay
			// distinct in the returned text.
			return GetFieldValue(fieldId, "-null-", "-empty-", "-error-");
		}

		/// <summary>
		/// Return the current value for a field looked up by its fieldId.
		/// This value can be retrieved from a status object navigated to
		/// either a record or a field.
		/// </summary>
		public string GetFieldValue(string fieldId, string nullValue, string emptyValue, string errorValue)
		{
			string fieldValue;

			try
			{
				fieldValue = theFinalStatusObject.GetFieldValue(fieldId);
				// Checks run in order. With the default markers, a native null gives -null-, a
				// native empty string gives -empty-, and a throw gives -error-; the nullValue
				// replacement is length-tested too, so a zero-length nullValue ends as emptyValue.
				if (fieldValue == null)
				{
					fieldValue = nullValue;
				}

				if (fieldValue.Length == 0)
				{
					fieldValue = emptyValue;
				}
			}
			catch (Exception )
			{
				fieldValue = errorValue;
			}

			return fieldValue;
		}

		public string GetUnmodifiedFieldValue(string fieldId)
		{
			return GetUnmodifiedFieldValue(fieldId, "-null-", "-empty-", "-error-");
		}

		/// <summary>
		/// Return the unmodified value of a field looked up by name.
		/// Only valid when the status object was navigated to a conflict record.
		/// </summary>
		public string GetUnmodifiedFieldValue(string fieldId, string nullValue, string emptyValue, string errorValue)
		{
			string fieldValue;

			try
			{
				// Same mapping as GetFieldValue, but the value is read through
				// GetDiffDbFieldValue.
				fieldValue = theFinalStatusObject.GetDiffDbFieldValue(fieldId);
				if (fieldValue == null)
				{
					fieldValue = nullValue;
				}

				if (fieldValue.Length == 0)
				{
					fieldValue = emptyValue;
				}
			}
			catch (Exception )
			{
				fieldValue = errorValue;
			}

			return fieldValue;
		}

		public bool IsRecordMarkedForMerge()
		{
			bool returnValue = false;

			try
			{
				int markedForMerge = theFinalStatusObject.IsRecordMarkedForMerge();
				// Any nonzero native value is true; a throw gives false, the same result as a real
				// zero.
				returnValue = !(markedForMerge == 0);
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		public bool IsRecordModified()
		{
			bool returnValue = false;
			try
			{
				// Like the other IsRecord checks, this answers for whatever record the native
				// cursor is on.
				int modified = theFinalStatusObject.IsRecordModified();
				returnValue = !(modified == 0);
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		public bool IsRecordNew()
		{
			bool returnValue = false;
			try
			{
				int isit = theFinalStatusObject.IsRecordNew();
				returnValue = !(isit == 0);
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		public bool IsRecordDeleted()
		{
			bool returnValue = false;
			try
			{
				int isit = theFinalStatusObject.IsRecordDeleted();
				returnValue = !(isit == 0);
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		public bool IsRecordUnchanged()
		{
			bool returnValue = false;
			try
			{
				int isit = theFinalStatusObject.IsRecordUnchanged();
				returnValue = !(isit == 0);
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		public FieldMergeResolutionAction GetFieldResolutionAction(string fieldId)
		{
			FieldMergeResolutionAction returnValue = FieldMergeResolutionAction.LeaveFieldsUnchanged;
			try
			{
				// The native int is cast with no range check, so a value outside 0 to 2 gives an
				// unnamed FieldMergeResolutionAction; a throw gives LeaveFieldsUnchanged, the same
				// as a real 0.
				int nAction = theFinalStatusObject.GetFieldResolutionAction(fieldId);
				returnValue = (FieldMergeResolutionAction)nAction;
			}
			catch (Exception )
			{
			}
			return returnValue ;
		}

		public bool SetFieldResolutionAction(string fieldId, FieldMergeResolutionAction fieldResolutionAction)
		{
			bool returnValue = false;
			try
			{
				// Sends the enum's int value (0, 1 or 2) to the native side; true only means the
				// call did not throw.
				theFinalStatusObject.SetFieldResolutionAction(fieldId, (int)fieldResolutionAction);
				returnValue = true;
			}
			catch (Exception )
			{
			}
			return returnValue;
		}

		/// <summary>
		/// Some translators will pass more information in conflict resolution before a merge begins
		/// than is in the final status. This method checks to see if this is such a translator.
		/// </summary>
		public bool ContainsEarlyConflictInformation
		{
			get 
			{
				bool returnValue = false;
				try
				{
					// Nonzero means true; a failed read gives false.
					int nEarlyConflictInfo  = theFinalStatusObject.ContainsEarlyConflictInformation;
					returnValue = !(nEarlyConflictInfo == 0);
				}
				catch (Exception )
				{
				}
				return returnValue;
			}
		}

		/// <summary>
		/// Releases the native status object.
		/// </summary>
		public void Dispose()
		{
			// The null check makes a second Dispose do nothing, and nulling the field after
			// Release sends later calls into their catch blocks and default results.
			if(this.theFinalStatusObject != null)
			{
				EngineObject.Release(this.theFinalStatusObject);
				theFinalStatusObject = null;
			}
		}

		/// <summary>
		/// These int values cross to the native side in both resolution calls, so changing a number
		/// changes what the native object receives.
		/// </summary>
		public enum FieldMergeResolutionAction
		{
			LeaveFieldsUnchanged = 0,
			CopyField1ToField2 = 1,
			CopyField2ToField1 = 2
		}
	}

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(ISyncStatusField))]
	public class SyncStatusField : ISyncStatusField
	{
		/// <summary>
		/// The parent is kept so GetFieldValue can read the value later through it.
		/// </summary>
		private SyncStatus syncStatus;
		private string fieldName;
		private string fieldId;
		private string linkedFieldId;
		private bool isModified;
		private bool isConflicted;
		private bool isSummary;
		private string _fieldType;
		/// <summary>
		/// Holds the native int flags, widened to long by the constructor call.
		/// </summary>
		private long _fieldFlags;

		/// <summary>
		/// Built by SyncStatus's field walks; every value except the field's value is fixed here
		/// and does not follow later cursor moves.
		/// </summary>
		internal SyncStatusField(
			SyncStatus syncStatus, 
			string name, 
			string fieldId, 
			string linkedFieldId, 
			bool isSummary, 
			bool isModified, 
			bool isConflicted,
			string fieldType,
			long fieldFlags)
		{
			this.syncStatus = syncStatus;
			this.fieldName = name;
			this.fieldId = fieldId;
			this.linkedFieldId = linkedFieldId;
			this.isSummary = isSummary;
			this.isModified = isModified;
			this.isConflicted = isConflicted;
			this._fieldType = fieldType;
			this._fieldFlags = fieldFlags;
		}

		public string Name
		{
			get
			{
				return this.fieldName;
			}
		}

		public string FieldId
		{
			get
			{
				return this.fieldId;
			}
		}

		public string LinkedFieldId
		{
			get
			{
				return this.linkedFieldId;
			}
		}

		public bool IsSummaryField
		{
			get
			{
				return this.isSummary;
			}
		}

		public bool IsModified
		{
			get
			{
				return this.isModified;
			}
		}
	
		public bool IsConflicted
		{
			get
			{
				return this.isConflicted;
			}
		}

		public string GetFieldValue()
		{
			string functionReturnValue = "";
			try
			{
				// Goes through the parent with the default markers, so the value comes from
				// wherever the parent's native cursor is when this is called, not when the field
				// was built, and after the parent's Dispose it is -error-.
				functionReturnValue = syncStatus.GetFieldValue(fieldId);
			}
			catch(Exception)
			{
			}
			return functionReturnValue;
		}

		public string FieldType
		{
			get
			{
				return this._fieldType;
			}
		}

		public long FieldFlags
		{
			get
			{
				return this._fieldFlags;
			}
		}
	}
}
