/*
 * Abstract base that gives value equality, hashing and ordering over up to three strings, which
 * subclasses fill through the constructors; the two-string constructor leaves string3 null.
 */
namespace Elysium.ComponentLib
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	public abstract class StringComparable : IComparable
	{
		protected string string1;
		protected string string2;
		protected string string3;

		public StringComparable(string string1, string string2) { this.string1 = string1; this.string2 = string2; }
		public StringComparable(string string1, string string2, string string3) { this.string1 = string1; this.string2 = string2; this.string3 = string3; }

		#region operate equals
		public bool Equals(StringComparable that)
		{
			if (ReferenceEquals(that, null))
				return false;
			return this.string1 == that.string1 && this.string2 == that.string2 && this.string3 == that.string3;
		}

		/// <summary>
		/// Requires the exact same runtime type, so different subclasses with equal strings are
		/// unequal; the typed Equals overload skips this check.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			StringComparable that = obj as StringComparable;
			return Equals(that);
		}

		/// <summary>
		/// Sums the hashes of the non-null strings, so equal objects hash equally, though swapping
		/// strings between slots gives the same sum.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 0;
			if (string1 != null)
				result += string1.GetHashCode();
			if (string2 != null)
				result += string2.GetHashCode();
			if (string3 != null)
				result += string3.GetHashCode();
			return result;
		}

		/// <summary>
		/// This instance sorts after null, and a different runtime type throws. Strings are
		/// compared with string.Compare in order, with later ones only breaking ties.
		/// </summary>
		public int CompareTo(Object obj)
		{
			if (obj == null)
				return 1;
			if (GetType() != obj.GetType())
				throw new ArgumentException();

			StringComparable that = obj as StringComparable;

			int result = string.Compare(this.string1, that.string1);
			if (result == 0)
			{
				result = string.Compare(this.string2, that.string2);
				if (result == 0)
					result = string.Compare(this.string3, that.string3);
			}

			return result;
		}
		#endregion

		#region operator overloading
		public static bool operator ==(StringComparable left, StringComparable right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null);
			return left.Equals(right);
		}

		public static bool operator !=(StringComparable left, StringComparable right)
		{
			return !(left == right);
		}
		#endregion
	}
}
