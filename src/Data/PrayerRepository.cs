/*
 * Keeps the widget's local data in SQLite behind one open connection: a key/value settings table,
 * one row of six times per zone and date, and a log of installed bundles. Writers open a
 * transaction with BeginTransaction and pass it to UpsertDays and RecordBundle, so the days and
 * the bundle row are committed together; reads and settings writes run outside any transaction.
 * Every statement is built by Command with named parameters, and dates and times are written and
 * parsed with the same invariant formats, so stored text compares in date order.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using PrayerWidget.Core.Model;

namespace PrayerWidget.Core.Data;

/// <summary>One installed bundle, as <see cref="PrayerRepository.RecordBundle"/> stores it.</summary>
public sealed record BundleRecord(
    string ZoneId,
    DateOnly ValidFrom,
    DateOnly ValidUntil,
    DateTimeOffset BundleGeneratedAt,
    DateTimeOffset InstalledAt,
    int SchemaVersion,
    string Source);

/// <summary>
/// The local SQLite store: settings, each zone's days and the installed bundles. Tables are
/// created when missing; ":memory:" gives a private in-memory store. Zone ids compare
/// case-insensitively in every query (COLLATE NOCASE). Dates and times are stored as invariant
/// text: yyyy-MM-dd, HH:mm and round-trip "O" instants.
/// </summary>
public sealed class PrayerRepository : IDisposable
{
    /// <summary>
    /// yyyy-MM-dd sorts as text in calendar order, which MAX(valid_until) in GetDataValidUntil
    /// depends on; a different format would also make ParseExact fail on rows already stored.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";
    /// <summary>
    /// Written and read back in this 24-hour form; GetDay's ParseExact rejects any stored time not
    /// in it.
    /// </summary>
    private const string TimeFormat = "HH:mm";

    /// <summary>
    /// Opened in the constructor and used by every statement until Dispose; with ":memory:" the
    /// data lasts only as long as this connection.
    /// </summary>
    private readonly SqliteConnection _connection;

    public PrayerRepository(string databasePath)
    {
        // The builder produces a properly quoted connection string, so the path is taken as the
        // data source rather than parsed as further options.
        _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
        _connection.Open();
        // IF NOT EXISTS makes reopening an existing file harmless. The (zone_id, date) primary key
        // is what lets UpsertDays replace a day, and NOCASE makes that key treat "Colombo" and
        // "colombo" as one zone. The bundles table has only the generated id as key, so every
        // install adds a row.
        Execute("""
            CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS prayer_days (
                zone_id TEXT NOT NULL COLLATE NOCASE, date TEXT NOT NULL,
                fajr TEXT NOT NULL, sunrise TEXT NOT NULL, dhuhr TEXT NOT NULL,
                asr TEXT NOT NULL, maghrib TEXT NOT NULL, isha TEXT NOT NULL,
                PRIMARY KEY (zone_id, date));
            CREATE TABLE IF NOT EXISTS bundles (
                id INTEGER PRIMARY KEY, zone_id TEXT NOT NULL COLLATE NOCASE,
                valid_from TEXT NOT NULL, valid_until TEXT NOT NULL, bundle_generated_at TEXT NOT NULL,
                installed_at TEXT NOT NULL, schema_version INTEGER NOT NULL, source TEXT NOT NULL);
            """, null);
    }

    /// <summary>
    /// ExecuteScalar yields null when no row matches, and the "as string" cast passes that on as a
    /// null result.
    /// </summary>
    public string? GetSetting(string key) =>
        Scalar("SELECT value FROM settings WHERE key = $key", ("$key", key)) as string;

    /// <summary>Replaces the value when the key is already stored.</summary>
    public void SetSetting(string key, string value) =>
        Execute("INSERT OR REPLACE INTO settings (key, value) VALUES ($key, $value)", null,
            ("$key", key), ("$value", value));

    /// <summary>
    /// The caller owns the returned transaction: pass it to UpsertDays and RecordBundle, then
    /// commit it; disposing it uncommitted rolls both back.
    /// </summary>
    public SqliteTransaction BeginTransaction() => _connection.BeginTransaction();

    /// <summary>A day already stored for the same zone and date is replaced.</summary>
    public void UpsertDays(string zoneId, IEnumerable<PrayerDay> days, SqliteTransaction transaction)
    {
        // One statement per day inside the caller's transaction; an empty sequence writes nothing,
        // and a date repeated in the sequence leaves its last occurrence stored.
        foreach (var day in days)
        {
            Execute("""
                INSERT OR REPLACE INTO prayer_days (zone_id, date, fajr, sunrise, dhuhr, asr, maghrib, isha)
                VALUES ($zone, $date, $fajr, $sunrise, $dhuhr, $asr, $maghrib, $isha)
                """, transaction,
                ("$zone", zoneId), ("$date", Text(day.Date)),
                ("$fajr", Text(day.Fajr)), ("$sunrise", Text(day.Sunrise)), ("$dhuhr", Text(day.Dhuhr)),
                ("$asr", Text(day.Asr)), ("$maghrib", Text(day.Maghrib)), ("$isha", Text(day.Isha)));
        }
    }

    /// <summary>
    /// Always inserts, so reinstalling a zone keeps the older rows and GetDataValidUntil takes the
    /// maximum across them; the "O" format keeps each instant's offset.
    /// </summary>
    public void RecordBundle(BundleRecord record, SqliteTransaction transaction) =>
        Execute("""
            INSERT INTO bundles (zone_id, valid_from, valid_until, bundle_generated_at, installed_at, schema_version, source)
            VALUES ($zone, $from, $until, $generated, $installed, $schema, $source)
            """, transaction,
            ("$zone", record.ZoneId), ("$from", Text(record.ValidFrom)), ("$until", Text(record.ValidUntil)),
            ("$generated", record.BundleGeneratedAt.ToString("O", CultureInfo.InvariantCulture)),
            ("$installed", record.InstalledAt.ToString("O", CultureInfo.InvariantCulture)),
            ("$schema", record.SchemaVersion), ("$source", record.Source));

    /// <summary>The zone's six times for the date, in Prayer order; null when none is stored.</summary>
    public PrayerDay? GetDay(string zoneId, DateOnly date)
    {
        using var command = Command("""
            SELECT fajr, sunrise, dhuhr, asr, maghrib, isha FROM prayer_days WHERE zone_id = $zone AND date = $date
            """, null, ("$zone", zoneId), ("$date", Text(date)));
        using var reader = command.ExecuteReader();
        // The primary key allows at most one row per zone and date, so a single Read is enough.
        if (!reader.Read())
            return null;
        // The SELECT lists columns in Prayer order, so column i fills slot i; for example column
        // 2, dhuhr, becomes times[2].
        var times = new TimeOnly[Prayers.Count];
        for (var i = 0; i < times.Length; i++)
            times[i] = TimeOnly.ParseExact(reader.GetString(i), TimeFormat, CultureInfo.InvariantCulture);
        return new PrayerDay(date, times);
    }

    /// <summary>The latest valid_until recorded for the zone; null when no bundle is installed.</summary>
    public DateOnly? GetDataValidUntil(string zoneId) =>
        Scalar("SELECT MAX(valid_until) FROM bundles WHERE zone_id = $zone", ("$zone", zoneId)) is string until
            ? DateOnly.ParseExact(until, DateFormat, CultureInfo.InvariantCulture)
            : null;

    /// <summary>
    /// Closing the connection ends an in-memory store's data; a file store keeps it for the next
    /// instance.
    /// </summary>
    public void Dispose() => _connection.Dispose();

    /// <summary>
    /// Values go in as object, so integers such as the schema version are bound as numbers and the
    /// rest as text.
    /// </summary>
    private void Execute(string sql, SqliteTransaction? transaction, params (string Name, object Value)[] parameters)
    {
        using var command = Command(sql, transaction, parameters);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Takes no transaction, so it is meant for reads and the settings lookup.
    /// </summary>
    private object? Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var command = Command(sql, null, parameters);
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Returns a command the caller must dispose. Values reach SQLite only as bound parameters,
    /// never spliced into the SQL text.
    /// </summary>
    private SqliteCommand Command(string sql, SqliteTransaction? transaction,
        params (string Name, object Value)[] parameters)
    {
        var command = _connection.CreateCommand();
        command.CommandText = sql;
        command.Transaction = transaction;
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command;
    }

    /// <summary>
    /// Invariant culture keeps the stored text independent of the machine's settings; for example
    /// April 1, 2027 becomes 2027-04-01.
    /// </summary>
    private static string Text(DateOnly date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

    private static string Text(TimeOnly time) => time.ToString(TimeFormat, CultureInfo.InvariantCulture);
}
