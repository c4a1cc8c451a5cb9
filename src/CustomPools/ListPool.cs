using System.Collections.Generic;
using UnityEngine.Events;

namespace CustomPools
{
	/// <summary>
	/// Static class that wraps <see cref="List{T}"/> <see cref="ObjectPool{T}"/> with type constraint.
	/// </summary>
	/// <typeparam name="T">The type of the pooled <see cref="List{T}"/>.</typeparam>
	public static class ListPool<T>
	{
		/// <summary>
		/// The number of <see cref="List{T}"/> items currently borrowed from the pool.
		/// </summary>
		public static int CountActive => Pool.CountActive;

		/// <summary>
		/// The clear action empties each list, so a reused list never carries items from its
		/// previous borrower. There is one pool for each T.
		/// </summary>
		private static readonly ObjectPool<List<T>> Pool = new ObjectPool<List<T>>(null, l => l.Clear());

		/// <summary>
		/// Grab a <see cref="List{T}"/> from the pool.
		/// </summary>
		/// <returns>A new or reused (if available) <see cref="List{T}"/>.</returns>
		public static List<T> Get()
		{
			return Pool.Get();
		}

		/// <summary>
		/// Release a <see cref="List{T}"/> to be reused in the future.
		/// </summary>
		/// <param name="toRelease">The <see cref="List{T}"/> to be released to the pool for reuse.</param>
		public static void Release(List<T> toRelease)
		{
			// Drop every reference after releasing, because the pool may give this list to another
			// caller.
			Pool.Release(toRelease);
		}
	}
}
