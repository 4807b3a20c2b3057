namespace JalviBex.Api
{
	using System;
	using System.Collections.Generic;

	using JalviBex.OneClient;

	/// <summary>
	/// Enumeration of all operations available in Quarantine API
	/// </summary>
	public interface IQuarantineApi
	{
		/// <summary>
		/// List items in the quarantine
		/// </summary>
		/// <returns>The collection of quarantine items. Client should dispose of the items after consumption.</returns>
		IReadOnlyCollection<QuarantineItem> ListItems();

		/// <summary>
		/// Deletes a single item from quarantine.
		/// </summary>
		/// <param name="id">Item id</param>
		void DeleteItem(int id);

		/// <summary>
		/// Restores a single item from quarantine.
		/// </summary>
		/// <param name="id">Item id</param>
		/// <param name="typeSPApi">Item type</param>
		void RestoreItem(int id, int typeSPApi);

		/// <summary>
		/// Submits item to the analysis service
		/// </summary>
		/// <param name="id">Item id.</param>
		/// <param name="email">User email.</param>
		/// <param name="comments">User comments.</param>
		/// <returns>Results of submission</returns>
		SubmissionResult SubmitItem(int id, string email, string comments);

		/// <summary>
		/// Gets the size of the quarantine item to be extracted.
		/// </summary>
		/// <param name="id">Item id.</param>
		/// <param name="subitemIndex">Sub-item index.</param>
		/// <returns>The item size.</returns>
		UInt32 GetQuarantineItemSize(uint id, int subitemIndex);

		/// <summary>
		/// Extracts the quarantine item to MMF.
		/// </summary>
		/// <param name="id">Item id.</param>
		/// <param name="objectHandle">The created MMF handle.</param>
		/// <param name="objectSize">Size of the created MMF.</param>
		/// <param name="subitemIndex">Sub-item index.</param>
		/// <returns>The result of the extraction.</returns>
		ExtractQuarantineItemStatus ExtractQuarantineItemToMmf(uint id,
			uint objectHandle,
			uint objectSize,
			int subitemIndex);
	}

	public enum ExtractQuarantineItemStatus
	{
		/// <summary>
		/// Ok is 0, and any other value means no data was extracted.
		/// </summary>
		Ok,
		Failed,
		ItemNotFound,
		CannotLoadObject,
		BadSubitemId,
		CannotOpenProcess,
		CannotOpenMemory,
		IncorrectSize,
		InvalidHandle,
		InvalidParameter,
		InternalError,
	}
}
