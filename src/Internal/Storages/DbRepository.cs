/*
 * Keeps an in-memory list of one table's rows as model objects and mirrors each add, update and
 * removal to the database. Every public method first goes through EnsureLoaded, which refuses to
 * run before the database is initialized and reads all records once. A stored entry is identified
 * by its Id, which Add assigns from the insert and Remove or Clear reset to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Storages.Database;

namespace LansaVan.Core.Internal.Storages
{
	internal class DbRepository<TModel> : IRepository<TModel> where TModel : DbModel, new()
	{
		private readonly List<TModel> cache = new List<TModel>();
		private readonly IDatabase database;
		
		private readonly string tableName;
		
		private bool loaded;

		internal DbRepository(IDatabase database, string tableName)
		{
			Ensure.ArgumentNotNull(database, nameof(database));
			Ensure.ArgumentNotNullOrEmpty(tableName, nameof(tableName));

			this.database = database;
			this.tableName = tableName;
		}

		public TModel[] GetAll()
		{
			EnsureLoaded();
			return cache.ToArray();
		}

		public TModel Get(long id)
		{
			EnsureLoaded();
			if (id <= 0) throw new ArgumentOutOfRangeException();
			return cache.FirstOrDefault(x => x.Id == id);
		}

		public bool Contains(TModel entry)
		{
			Ensure.ArgumentNotNull(entry, nameof(entry));
			EnsureLoaded();
			return cache.Exists(x => x.Id == entry.Id);
		}

		public void Add(TModel entry)
		{
			Ensure.ArgumentNotNull(entry, nameof(entry));
			EnsureLoaded();
			// An entry that is already stored but is absent from the cache is inserted again and
			// receives a new Id.
			if (entry.IsStored && Contains(entry))
				throw new Exception("Entry already stored in database!");

			entry.Id = database.InsertRecord(tableName, entry.GetData());
			cache.Add(entry);
		}

		public void Update(TModel entry)
		{
			Ensure.ArgumentNotNull(entry, nameof(entry));
			EnsureLoaded();
			// This check uses the list's default equality for the model rather than comparing Ids,
			// unlike Contains above.
			if (!entry.IsStored || !cache.Contains(entry))
				throw new Exception("Entry no stored in database!");
			
			database.UpdateRecord(tableName, entry.Id, entry.GetData());
			entry.IsDirty = false;
		}

		public bool Remove(TModel entry)
		{
			Ensure.ArgumentNotNull(entry, nameof(entry));
			EnsureLoaded();

			if (!entry.IsStored || !cache.Contains(entry))
				return false;

			var result = database.DeleteRecord(tableName, entry.Id);
			if (result)
			{
				entry.Id = 0;
				cache.Remove(entry);
			}

			return result;
		}

		public void Clear()
		{
			EnsureLoaded();
			// Iterates a copy because entries are removed inside the loop. Rows whose delete fails
			// stay cached and keep their Id.
			foreach (var entry in cache.ToArray())
			{
				if (!database.DeleteRecord(tableName, entry.Id)) continue;

				entry.Id = 0;
				cache.Remove(entry);
			}
		}

		private void EnsureLoaded()
		{
			if (!database.IsInitialized)
				throw new Exception($"Trying to use an repository of {typeof(TModel)} type when database is not initialized");

			if (loaded) return;

			using IRecordsReader recordsReader = database.SelectAllRecords(tableName);

			// Rows are gathered locally first. If a read throws, the cache stays empty and loaded
			// stays false, so the next call reads again.
			var loadedEntries = new List<TModel>();
			while (recordsReader.ReadNext())
			{
				var readerData = recordsReader.GetData();
				var entry = new TModel();
					
				entry.SetData(readerData);
				loadedEntries.Add(entry);
			}

			cache.AddRange(loadedEntries);
			loaded = true;
		}

		public void UpdateDirty()
		{
			EnsureLoaded();
			// Update writes each dirty entry and clears its flag, so a second call with no new
			// changes writes nothing.
			foreach (var member in cache.Where(x => x.IsDirty).ToArray())
				Update(member);
		}
	}
}
