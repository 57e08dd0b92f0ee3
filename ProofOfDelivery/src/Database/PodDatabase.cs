/*
 * Keeps one SQLite connection to a database file under local application data, and mirrors each
 * model table in memory through static Table collections. Init opens the connection, creates or
 * updates the tables, including link tables that have no collection here, and then fills each
 * collection with its rows and their related children. Save dereferences the connection that Init
 * sets, so Init must run first. ResetDatabase closes the connection, deletes the file and calls
 * Init again. Save writes one collection back: first its removed rows, then inserts and updates.
 */
using System;
using System.IO;

using SQLite;
using SQLiteNetExtensions.Extensions;

using com.valtatia.ProofOfDelivery.Models;

namespace com.valtatia.ProofOfDelivery.Database
{
	internal static class PodDatabase
	{
		/// <summary>
		/// Resolved once by DatabaseFile and reused, so ResetDatabase deletes the same file Init
		/// opened.
		/// </summary>
		private static string ms_strDatabaseFile;
		private static SQLiteConnection ms_scConnection;

		//// Public properties

		public static Table<Employee> Employees { get; } = new Table<Employee>();

		public static Table<Warehouse> Warehouses { get; } = new Table<Warehouse>();

		public static Table<Vehicle> Vehicles { get; } = new Table<Vehicle>();

		public static Table<PaymentType> PaymentTypes { get; } = new Table<PaymentType>();

		public static Table<ReturnNotesTemplate> ReturnNotesTemplates { get; } = new Table<ReturnNotesTemplate>();

		public static Table<PendingDelivery> PendingDeliveries { get; } = new Table<PendingDelivery>();

		public static Table<CompletedDelivery> CompletedDeliveries { get; } = new Table<CompletedDelivery>();

		public static Table<ReturnedItem> ReturnedItems { get; } = new Table<ReturnedItem>();

		public static Table<Photo> Photos { get; } = new Table<Photo>();

		public static Table<GpsEntry> GpsEntries { get; } = new Table<GpsEntry>();

		//// Private properties

		private static string DatabaseFile
		{
			get
			{
				ms_strDatabaseFile = ms_strDatabaseFile ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProofOfDelivery.db3");
				return ms_strDatabaseFile;
			}
		}

		//// Public functions

		public static void Init()
		{
			DeviceSpecific.Log.Info("Database: Initializing database");
			// The second argument tells sqlite-net to store DateTime values as ticks.
			ms_scConnection = new SQLiteConnection(DatabaseFile, true);

			DeviceSpecific.Log.Info("Database: Creating/updating tables");
			// For an existing table, CreateTable adds any columns the model has gained and keeps
			// the existing data.
			ms_scConnection.CreateTable<GpsEntry>();
			ms_scConnection.CreateTable<Employee>();
			ms_scConnection.CreateTable<Warehouse>();
			ms_scConnection.CreateTable<Vehicle>();
			ms_scConnection.CreateTable<PaymentType>();
			ms_scConnection.CreateTable<ReturnNotesTemplate>();
			ms_scConnection.CreateTable<Photo>();
			ms_scConnection.CreateTable<PendingDelivery>();
			ms_scConnection.CreateTable<CompletedDelivery>();
			ms_scConnection.CreateTable<CompletedDeliveryItem>();
			ms_scConnection.CreateTable<CompletedDeliveryPhoto>();
			ms_scConnection.CreateTable<ReturnedItem>();
			ms_scConnection.CreateTable<ReturnedItemItem>();
			ms_scConnection.CreateTable<ReturnedItemPhoto>();

			DeviceSpecific.Log.Info("Database: Loading table data");
			// GetAllWithChildren also loads each row's related objects, so every collection starts
			// with complete records.
			Employees.SetRecords(ms_scConnection.GetAllWithChildren<Employee>());
			Warehouses.SetRecords(ms_scConnection.GetAllWithChildren<Warehouse>());
			Vehicles.SetRecords(ms_scConnection.GetAllWithChildren<Vehicle>());
			PaymentTypes.SetRecords(ms_scConnection.GetAllWithChildren<PaymentType>());
			ReturnNotesTemplates.SetRecords(ms_scConnection.GetAllWithChildren<ReturnNotesTemplate>());
			PendingDeliveries.SetRecords(ms_scConnection.GetAllWithChildren<PendingDelivery>());
			CompletedDeliveries.SetRecords(ms_scConnection.GetAllWithChildren<CompletedDelivery>());
			ReturnedItems.SetRecords(ms_scConnection.GetAllWithChildren<ReturnedItem>());
			Photos.SetRecords(ms_scConnection.GetAllWithChildren<Photo>());
			GpsEntries.SetRecords(ms_scConnection.GetAllWithChildren<GpsEntry>());
			DeviceSpecific.Log.Info("Database: Initialization complete");
		}

		public static void ResetDatabase()
		{
			DeviceSpecific.Log.Info("Database: Resetting database to initial blank state");

			// The connection is still null if Init never ran, and then there is nothing to close.
			if (ms_scConnection != null)
			{
				try
				{
					ms_scConnection.Close();
					ms_scConnection.Dispose();
				}

				catch (NullReferenceException) { /* Intentionally blank */ }

				// Cleared so that, if Init fails afterward, Save does not reach a disposed
				// connection.
				ms_scConnection = null;
			}

			if (File.Exists(DatabaseFile))
				File.Delete(DatabaseFile);

			// Init opens a new empty file at the same path and reloads every collection, leaving
			// them empty.
			Init();
		}

		/// <summary>
		/// Removed rows are deleted and the removal list is cleared before any insert or update is
		/// written.
		/// </summary>
		public static void Save<T>(Table<T> tRecords)
			where T : TableRow<T>, new()
		{
			foreach (T trRecord in tRecords.RemovedItems)
				ms_scConnection.Delete(trRecord);

			tRecords.RemovedItems.Clear();

			foreach (T trRecord in tRecords)
			{
				// Rows that are neither new nor dirty are skipped, so an unchanged collection
				// causes no writes.
				if (trRecord.IsNew)
				{
					ms_scConnection.InsertWithChildren(trRecord);
					trRecord.AcceptChanges();
				}

				else if (trRecord.IsDirty)
				{
					ms_scConnection.UpdateWithChildren(trRecord);
					trRecord.AcceptChanges();
				}
			}
		}
	}
}
