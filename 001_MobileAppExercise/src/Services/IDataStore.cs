/*
 * Generic async store contract keyed by string ids. Writes return a bool, and GetItemsAsync takes
 * an optional forceRefresh that defaults to false.
 */
using MobileAppExercise.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppExercise.Services
{
	public interface IDataStore<T>
	{
		Task<bool> AddItemAsync(T item);
		Task<bool> UpdateItemAsync(T item);
		Task<bool> DeleteItemAsync(string id);
		Task<T> GetItemAsync(string id);
		Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
	}
}
