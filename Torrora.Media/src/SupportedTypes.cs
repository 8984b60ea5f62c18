/*
 * Keeps a minimal set of IMediaItem types in which no entry is assignable to another: adding a
 * type already covered by a supported base does nothing, and adding a base first drops its derived
 * entries. Example: adding IFsdsFileItem and then IVisualMediaItem leaves only IVisualMediaItem,
 * while the reverse order skips IFsdsFileItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrora.Media
{
	public class SupportedTypes : System.Collections.Generic.IEnumerable<Type>
	{
		private readonly HashSet<Type> _supportedTypes;

		public SupportedTypes(params Type[] types)
		{
			_supportedTypes = new HashSet<Type>();

			foreach (var type in types)
			{
				AddSupport(type);
			}
		}

		private void AddSupport(Type type)
		{
			ValidateIsMediaType(type);

			if (!IsSupported(type))
			{
				RemoveDerivedTypes(type);
				_supportedTypes.Add(type);
			}
		}

		public bool IsSupported(Type type)
		{
			foreach (Type supported in _supportedTypes)
			{
				if (supported.IsAssignableFrom(type))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first supported type assignable from the argument in set order, which
		/// matters when a type implements two unrelated supported interfaces; throws
		/// KeyNotFoundException when none fits.
		/// </summary>
		public Type FindSupportedBase(Type type)
		{
			foreach (Type supported in _supportedTypes)
			{
				if (supported.IsAssignableFrom(type))
				{
					return supported;
				}
			}

			throw new KeyNotFoundException("Type is not supported: " + type);
		}

		public IEnumerator<Type> GetEnumerator()
		{
			foreach (var type in _supportedTypes)
			{
				yield return type;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void ValidateIsMediaType(Type type)
		{
			if (typeof(IMediaItem).IsAssignableFrom(type) == false)
			{
				throw new InvalidOperationException("Type must be an IMediaItem, Type = " + type);
			}
		}

		private void RemoveDerivedTypes(Type type)
		{
			// Matches are collected first and removed afterwards, because removing from a HashSet
			// while enumerating it throws.
			IList<Type> toRemove = new List<Type>();

			foreach (var supportedType in _supportedTypes)
			{
				if (type.IsAssignableFrom(supportedType))
				{
					toRemove.Add(supportedType);
				}
			}

			foreach (var removeType in toRemove)
			{
				_supportedTypes.Remove(removeType);
			}
		}
	}
}
