/*
 * Keeps a local SQLite database of counterpart mappings, nomenclature mappings, processed document
 * IDs, public keys and name-value options, all reached through one lazily created shared instance.
 * SetDbPath picks the file path, and the constructor, which runs on the first read of Instance,
 * opens that file and creates any missing tables, so SetDbPath and the IsTest flag must be set
 * before first use. Each query method builds a parameterized command on the single shared
 * connection and disposes the command before returning. The Replace methods translate an address
 * between its remote and local forms through analogsConterparts, and when no record exists yet
 * they store one so the mapping can be filled in later. Close drops the instance, so the next
 * access reopens the database from the current DbPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using DocExchange.ComClient.Documents;
using DocExchange.Common;
using DocExchange.ComClient.Core;
using System.IO;
using DocExchange.DataContracts;

namespace DocExchange.ComClient.Core
{   
    /// <summary>
    /// Every method shares the SqliteConnection field, so calls only work between OpenReal and
    /// CloseReal; after CloseReal the field is null and commands built on it fail.
    /// </summary>
    public class Repository
    {
        /// <summary>
        /// File name joined to the directory chosen in SetDbPath; in test mode ".test" is appended,
        /// giving "database.sqlite.test".
        /// </summary>
        const string dbName = "database.sqlite";
        /// <summary>
        /// Subfolder created under the user's roaming application-data folder when SetDbPath gets
        /// an empty directory or cannot create the one it was given.
        /// </summary>
        const string ProgramFolder = "DocExchange";
        /// <summary>
        /// Set on the first read of Instance and reset to null by Close, so the next read builds
        /// and opens a new instance.
        /// </summary>
        static Repository _instance;

        /// <summary>
        /// Путь к файлу базы данных
        /// </summary>
        static string _dbPath;

        /// <summary>
        /// Подключение к базе данных для отправленных документов
        /// </summary>
        SQLiteConnection SqliteConnection;
        /// <summary>
        /// Maps a remote INN and name pair to its local pair for one kind of row; the Organization
        /// methods below pass true for isOrganization and the Conterpart ones pass false. Only rows
        /// whose local INN and name are both filled qualify, so a row with a blank local side gives
        /// null, just as a missing row does. Example: a row (innRemoute "7701", nameRemoute "A",
        /// innLocal "5002", nameLocal "B") answers INN "7701", Name "A" with a new address INN
        /// "5002", Name "B". If several rows qualify, the first one the reader returns is used.
        /// </summary>
        public OrganizationAddress GetConterpartAnalog(OrganizationAddress conterpart, bool isOrganization)
        {
            try
            {
                // The command is disposed by the using block, but the shared connection stays open
                // for later calls.
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    // The non-empty conditions on the local columns are the same ones
                    // HaveRemoteConterpartAnalog uses, which keeps the two methods in step.
                    comm.CommandText = @"SELECT innLocal, nameLocal 
                                            FROM analogsConterparts 
                                            WHERE innRemoute = @innRemoute AND nameRemoute = @nameRemoute 
                                            AND innLocal <> '' AND nameLocal <> ''
                                            AND isOrganization=@isOrganization";
                    // INN and Name are bound exactly as given, without trimming, unlike the
                    // nomenclature queries further down, so surrounding spaces make a different
                    // key.
                    comm.Parameters.AddWithValue("@innRemoute", conterpart.INN);
                    comm.Parameters.AddWithValue("@nameRemoute", conterpart.Name);
                    comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                    comm.CommandType = System.Data.CommandType.Text;
                    using (SQLiteDataReader r = comm.ExecuteReader())
                    {
                        // Only the first row is read; the reader is disposed on return from either
                        // branch.
                        if (r.Read())
                        {
                            // The as-string cast yields null for any value that is not text, so
                            // INN or Name can come back null.
                            return new OrganizationAddress() { INN = (r["innLocal"] as string), Name = (r["nameLocal"] as string) };
                        }else
                        {
                            return null;
                        }
                    }
                }
            }catch(Exception ex)
            {
                // Any failure in the lookup is rethrown as RepositoryException carrying the
                // counterpart's text.
                throw new RepositoryException(ex, "Не удалось получить список аналогов. Контрагент: {0}",conterpart.ToString());
            }
        }
        /// <summary>
        /// Reverse of GetConterpartAnalog: maps a local INN and name pair to its remote pair and
        /// ignores rows whose remote INN or name is empty. HaveLocalConterpartAnalogLocal uses the
        /// same conditions, so the Replace methods can call it first and then rely on a non-null
        /// result here.
        /// </summary>
        public OrganizationAddress GetConterpartAnalogByLocal(OrganizationAddress conterpart, bool isOrganization)
        {
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    // The blank-remote filter means a row with a blank remote side never answers
                    // this lookup.
                    comm.CommandText = @"SELECT innRemoute, nameRemoute  
                                            FROM analogsConterparts
                                            WHERE  innLocal = @innLocal AND nameLocal= @nameLocal 
                                            AND innRemoute <> '' AND nameRemoute <> '' 
                                            AND isOrganization = @isOrganization";
                    comm.Parameters.AddWithValue("@innLocal", conterpart.INN);
                    comm.Parameters.AddWithValue("@nameLocal", conterpart.Name);
                    comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                    comm.CommandType = System.Data.CommandType.Text;
                    using (SQLiteDataReader r = comm.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            // Builds a new address object from the stored remote columns; the
                            // argument is not modified.
                            return new OrganizationAddress() { INN = (r["innRemoute"] as string), Name = (r["nameRemoute"] as string) };
                        }else
                        { 
                            return null;
                        }
                    }
                }
            }catch(Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось получить список аналогов. Контрагент: {0}",conterpart.ToString());
            }
        }
        #region AnalogsConterparts
        /// <summary>
        /// Есть запись об этом адресе (возможно несотавивший с аналогом)
        /// </summary>
        /// <param name="conterpart"></param>
        /// <returns></returns>
        public bool HaveRecordRemouteAdress(OrganizationAddress conterpart, bool isOrganization)
        {
            // An address without an INN reports false without a query, which also sends
            // AddOrUpdateConterpartAnalog to its insert branch for such an address.
            if (conterpart == null)
                return false;
            if (string.IsNullOrEmpty(conterpart.INN))
                return false;
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                // Unlike GetConterpartAnalog, this counts a row whatever its local side holds, so
                // a row with blank local columns makes it true. ExecuteScalar gives the text
                // "true" for a hit and null for no row, and the empty check below turns that into
                // a bool.
                comm.CommandText = @"SELECT 'true' 
                                        FROM analogsConterparts 
                                        WHERE innRemoute = @innRemoute AND nameRemoute = @nameRemoute
                                            AND isOrganization=@isOrganization LIMIT 1";

                // The name is matched exactly, so the same INN with a differently spelled name
                // counts as a separate record.
                comm.Parameters.AddWithValue("@innRemoute", conterpart.INN);
                comm.Parameters.AddWithValue("@nameRemoute", conterpart.Name);
                comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }
        /// <summary>
        /// Есть запись об этом адресе (возможно несотавивший с аналогом)
        /// </summary>
        /// <param name="conterpart"></param>
        /// <returns></returns>
        public bool HaveRecordLocalAdress(OrganizationAddress conterpart, bool isOrganization)
        {
            // Same guard as in HaveRecordRemouteAdress, applied to the local side.
            if (conterpart == null)
                return false;
            if (string.IsNullOrEmpty(conterpart.INN))
                return false;
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                // Counts any row with this local pair, including one whose remote columns are
                // blank.
                comm.CommandText = @"SELECT 'true' 
                                        FROM analogsConterparts 
                                        WHERE innLocal = @innLocal AND nameLocal = @nameLocal
                                            AND isOrganization=@isOrganization LIMIT 1";

                comm.Parameters.AddWithValue("@innLocal", conterpart.INN);
                comm.Parameters.AddWithValue("@nameLocal", conterpart.Name);
                comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                comm.CommandType = System.Data.CommandType.Text;
                // No row gives a null scalar, which reads as false.
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }
        /// <summary>
        /// есть аналог удаленного контрагента
        /// </summary>
        /// <param name="conterpart"></param>
        /// <returns></returns>
        public bool HaveRemoteConterpartAnalog(OrganizationAddress conterpart, bool isOrganization)
        {
            // There is no null guard here, so a null conterpart fails when its INN is read. A true
            // result means GetConterpartAnalog finds a row for the same arguments, because both
            // queries share their WHERE conditions.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT 'true' 
                                        FROM analogsConterparts 
                                        WHERE innRemoute = @innRemoute AND nameRemoute = @nameRemoute 
                                        AND innLocal <> '' AND nameLocal <> ''
                                            AND isOrganization=@isOrganization LIMIT 1";
                comm.Parameters.AddWithValue("@innRemoute", conterpart.INN);
                comm.Parameters.AddWithValue("@nameRemoute", conterpart.Name);
                comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                comm.CommandType = System.Data.CommandType.Text;
                // The LIMIT 1 stops at the first hit; the answer does not depend on how many rows
                // match.
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }
        /// <summary>
        /// есть аналог локального контрагента
        /// </summary>
        /// <param name="conterpart"></param>
        /// <returns></returns>
        public bool HaveLocalConterpartAnalogLocal(OrganizationAddress conterpart, bool isOrganization)
        {
            // Local-side twin of HaveRemoteConterpartAnalog; its conditions equal those of
            // GetConterpartAnalogByLocal.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT 'true' 
                                        FROM analogsConterparts 
                                        WHERE innLocal  = @innLocal AND nameLocal = @nameLocal 
                                        AND innRemoute <> '' AND nameRemoute <> ''
                                            AND isOrganization=@isOrganization LIMIT 1";
                comm.Parameters.AddWithValue("@innLocal", conterpart.INN);
                comm.Parameters.AddWithValue("@nameLocal", conterpart.Name);
                comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Takes the local address as a string, parses it with OrganizationAddress.FromURL and asks
        /// whether that pair has a filled remote side; nothing is written.
        /// </summary>
        public bool HaveLocalConterpartAnalog(string url, bool isOrganization)
        {
            OrganizationAddress conterpart = OrganizationAddress.FromURL(url);
            return HaveLocalConterpartAnalogLocal(conterpart, isOrganization);
        }

        /// <summary>
        /// Upsert keyed on the remote pair of electrodocConterpart plus isOrganization; the local
        /// pair always comes from parsing localConterpart with OrganizationAddress.FromURL. When a
        /// record with that remote pair exists, every matching row gets the new local pair and a
        /// remote pair taken from the innRemoute and nameRemoute arguments. Otherwise one row is
        /// inserted, with its remote side taken from electrodocConterpart, or from the arguments
        /// when electrodocConterpart has no INN. Note that nameRemoute comes before innRemoute in
        /// the parameter list.
        /// </summary>
        public void AddOrUpdateConterpartAnalog(OrganizationAddress electrodocConterpart, string localConterpart, string nameRemoute, string innRemoute,bool isOrganization)
        {
            try
            {
                OrganizationAddress conterpart = OrganizationAddress.FromURL(localConterpart);
                // HaveRecordRemouteAdress answers false for an empty INN, so an
                // electrodocConterpart without an INN always leads to an insert, never an update.
                if (HaveRecordRemouteAdress(electrodocConterpart, isOrganization))
                {
                    using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                    {
                        // The WHERE clause uses the old remote pair while SET writes the new one,
                        // so a caller that wants to keep the remote side must pass it again as
                        // innRemoute and nameRemoute; passing empty strings blanks it. Example:
                        // old remote ("7701", "A") with innRemoute "7702" and nameRemoute "A2"
                        // moves the row to remote ("7702", "A2").
                        comm.CommandText = @"UPDATE analogsConterparts 
                                                SET innLocal = @innLocal, nameLocal= @nameLocal, innRemoute = @newInnRemoute, nameRemoute = @newNameRemoute
                                                WHERE innRemoute = @innRemoute AND nameRemoute = @nameRemoute
                                                AND isOrganization=@isOrganization";
                        comm.Parameters.AddWithValue("@innLocal", conterpart.INN);
                        comm.Parameters.AddWithValue("@nameLocal", conterpart.Name);
                        comm.Parameters.AddWithValue("@innRemoute", electrodocConterpart.INN);
                        comm.Parameters.AddWithValue("@nameRemoute", electrodocConterpart.Name);
                        comm.Parameters.AddWithValue("@newInnRemoute", innRemoute);
                        comm.Parameters.AddWithValue("@newNameRemoute", nameRemoute);
                        comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                        comm.CommandType = System.Data.CommandType.Text;
                        // All rows matching the old remote pair and kind are updated in one
                        // statement.
                        comm.ExecuteNonQuery();
                    }
                }else //Добавить
                {
                    using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                    {
                        // The unique index over innLocal, nameLocal, innRemoute, nameRemoute and
                        // isOrganization makes an insert of an identical combination fail; that
                        // error is wrapped in RepositoryException below.
                        comm.CommandText = @"INSERT INTO analogsConterparts(ID, innLocal, nameLocal, innRemoute, nameRemoute,isOrganization) 
                                                                       VALUES(@ID, @innLocal, @nameLocal, @innRemoute, @nameRemoute, @isOrganization)";

                        // A GUID string is 36 characters, the declared width of the ID column.
                        comm.Parameters.AddWithValue("@ID", Guid.NewGuid().ToString());
                        comm.Parameters.AddWithValue("@innLocal", conterpart.INN);
                        comm.Parameters.AddWithValue("@nameLocal", conterpart.Name);
                        comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                        
                        // With an empty remote INN, the remote side comes from the innRemoute and
                        // nameRemoute arguments; the Replace methods pass empty strings for both.
                        if (string.IsNullOrEmpty(electrodocConterpart.INN))
                        {
                            //зашлик против пустотвы
                            comm.Parameters.AddWithValue("@innRemoute", innRemoute);
                            comm.Parameters.AddWithValue("@nameRemoute", nameRemoute);
                        }
                        else
                        {
                            comm.Parameters.AddWithValue("@innRemoute", electrodocConterpart.INN);
                            comm.Parameters.AddWithValue("@nameRemoute", electrodocConterpart.Name);
                        }
                        comm.CommandType = System.Data.CommandType.Text;
                        comm.ExecuteNonQuery();
                    }
                }
            }catch(RepositoryException ex)
            {
                // A RepositoryException is passed on as it is; only other exceptions are wrapped
                // with the message below.
                throw ex;
            }catch(Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось добавить аналог. ИНН: {0}", electrodocConterpart.ToString());
            }
        }

        /// <summary>
        /// Uses the remote columns of a row, such as one returned by GetConterpartAnalogs, as the
        /// key, so the change reaches the stored row that carries those remote values.
        /// </summary>
        public void AddOrUpdateConterpartRecord(ConterpartAnalog row, string localConterpart, string nameRemoute, string innRemoute, bool isOrganization)
        {
            // The row's local columns are not used; the local side comes only from
            // localConterpart.
            AddOrUpdateConterpartAnalog(new OrganizationAddress() { INN = row.INNRemoute, Name = row.NameRemoute }, localConterpart, nameRemoute, innRemoute, isOrganization);
        }

        /// <summary>
        /// Получить таблицу 
        /// </summary>
        /// <param name="onlyEmpty">Только с полностью зоблонными записями</param>
        /// <returns></returns>
        public ConterpartAnalog[] GetConterpartAnalogs(bool onlyEmpty, bool isOrganization)
        {
            // Reads the rows of one kind into ConterpartAnalog objects.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT innLocal, nameLocal, innRemoute, nameRemoute
                                        FROM analogsConterparts WHERE isOrganization = @isOrganization ";
                
                // When onlyEmpty is true, the extra condition keeps only rows whose local INN and
                // name are both filled and leaves out rows with a blank local side; when false,
                // every row of the kind is returned.
                if (onlyEmpty)
                {
                    comm.CommandText += " AND innLocal <> '' AND nameLocal <> ''";
                }
                comm.Parameters.AddWithValue("@isOrganization", isOrganization);
                // Appended after the optional filter so ORDER BY stays the last clause; results
                // are sorted by remote INN, then remote name.
                comm.CommandText += " ORDER BY innRemoute,nameRemoute";
                comm.CommandType = System.Data.CommandType.Text;
                List<ConterpartAnalog> lst = new List<ConterpartAnalog>();
                using (SQLiteDataReader r = comm.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Each column goes through the as-string cast, so a non-text value becomes
                        // null in the object.
                        ConterpartAnalog row = new ConterpartAnalog()
                        {
                            INNLocal = (r["innLocal"] as string),
                            NameLocal = (r["nameLocal"] as string),
                            INNRemoute = (r["innRemoute"] as string),
                            NameRemoute = (r["nameRemoute"] as string)

                        };
                        lst.Add(row);
                    }
                }
                // An empty result gives an empty array, not null.
                return lst.ToArray();
            }

        }




        /// <summary>
        /// Deletes by remote pair and kind only, so every row sharing that remote pair is removed
        /// whatever its local side holds. For example, if several rows have an empty remote INN and
        /// name, passing any one of them removes all of them.
        /// </summary>
        public void DeleteConterpart(ConterpartAnalog conterpart, bool isOrganization)
        {
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    comm.CommandText = @"DELETE FROM analogsConterparts 
                                            WHERE innRemoute = @innRemoute AND nameRemoute = @nameRemoute AND isOrganization = @isOrganization";
                    comm.Parameters.AddWithValue("@innRemoute", conterpart.INNRemoute);
                    comm.Parameters.AddWithValue("@nameRemoute", conterpart.NameRemoute);
                    comm.Parameters.AddWithValue("@isOrganization", isOrganization);

                    comm.CommandType = System.Data.CommandType.Text;
                    // The row count is not checked, so deleting a pair that is not stored does
                    // nothing and raises no error.
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось получить список аналогов. Контрагент: {0}", conterpart.ToString());
            }
        }

        /// <summary>
        /// Если есть аналог локальго возвращает удаленный адрес аналога, если нет - оставляет все как есть
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public OrganizationAddress ReplaceLocalToRemouteAnalogConterpart(OrganizationAddress address)
        {
            // This check and GetConterpartAnalogByLocal share their conditions, so this branch
            // returns a new, non-null address holding the remote pair; the false argument selects
            // counterpart rows.
            if (HaveLocalConterpartAnalogLocal(address, false))
            {
                return GetConterpartAnalogByLocal(address, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(address.INN) && !HaveRecordLocalAdress(address, false))
                {
                    // A local address with an INN and no row gets a row with an empty remote side,
                    // so GetConterpartAnalogs lists it with blank remote columns. Checking
                    // HaveRecordLocalAdress first keeps a repeat call from inserting the same
                    // combination again and hitting the unique index; as it answers false for an
                    // empty INN, an address without an INN gets no row.
                    AddOrUpdateConterpartAnalog(new OrganizationAddress(), address.ToString(), string.Empty, string.Empty, false);
                }
                // Returns the caller's own object, so on this path the result and the argument are
                // the same instance.
                return address;
            }
        }

        /// <summary>
        /// Organization variant of ReplaceLocalToRemouteAnalogConterpart: the same steps with
        /// isOrganization true, so its rows never mix with those of the counterpart variant.
        /// </summary>
        public OrganizationAddress ReplaceLocalToRemouteAnalogOrganization(OrganizationAddress address)
        {
            if (HaveLocalConterpartAnalogLocal(address, true))
            {
                return GetConterpartAnalogByLocal(address, true);
            }
            else
            {
                if (!string.IsNullOrEmpty(address.INN) && !HaveRecordLocalAdress(address, true))
                {
                    // The local address is passed as address.ToString() and parsed back by
                    // OrganizationAddress.FromURL inside AddOrUpdateConterpartAnalog, so the
                    // stored local pair is whatever that round trip yields.
                    AddOrUpdateConterpartAnalog(new OrganizationAddress(), address.ToString(), string.Empty, string.Empty, true);
                }
                return address;
            }
        }

        /// <summary>
        /// Если есть аналог удаленного агдреса-возвращает аналоя. если нет - сохраняет незаполненую запись.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public OrganizationAddress ReplaceRemouteToLocalAnalogConterpart(OrganizationAddress address)
        {
            // A hit means a row for this remote pair has a filled local side; the result is then a
            // new address carrying that local pair.
            if (HaveRemoteConterpartAnalog(address,false))
            {
                return GetConterpartAnalog(address, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(address.INN) && !HaveRecordRemouteAdress(address, false))
                {
                    // The row is keyed by the remote pair, so on the next call
                    // HaveRecordRemouteAdress is true and no second row is added. It answers false
                    // for an empty INN, so an address without an INN gets no row. " | " is handed
                    // to OrganizationAddress.FromURL as the local side.
                    AddOrUpdateConterpartAnalog(address, " | ", string.Empty, string.Empty, false);
                }
                // Without a complete mapping the remote address itself is returned, so the result
                // alone does not show whether a translation happened.
                return address;
            }
        }

        /// <summary>
        /// Organization variant of ReplaceRemouteToLocalAnalogConterpart, working only on rows with
        /// isOrganization true.
        /// </summary>
        public OrganizationAddress ReplaceRemouteToLocalAnalogOrganization(OrganizationAddress address)
        {
            if (HaveRemoteConterpartAnalog(address, true))
            {
                // Non-null for the same reason as in the counterpart variant, since the check and
                // the lookup share their conditions.
                return GetConterpartAnalog(address, true);
            }
            else
            {
                if (!string.IsNullOrEmpty(address.INN) && !HaveRecordRemouteAdress(address, true))
                {
                    AddOrUpdateConterpartAnalog(address, " | ", string.Empty, string.Empty, true);
                }
                return address;
            }
        }
        #endregion
        /// <summary>
        /// Private, so only Instance builds the object; it opens the database at once, so SetDbPath
        /// must have set DbPath beforehand.
        /// </summary>
        private Repository()
        {
            OpenReal();
        }

        /// <summary>
        /// Read only by SetDbPath, so it must be set before SetDbPath runs; changing it later does
        /// not alter a path already chosen.
        /// </summary>
        public static bool IsTest = false;

        /// <summary>
        /// Builds the instance on first read and returns the same one until Close clears it.
        /// </summary>
        public static Repository Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Repository();
                }
                return _instance;
            }
        }

        /// <summary>
        /// If no instance exists yet, reading Instance already opens the database in the
        /// constructor, and OpenReal then closes and reopens it. With an existing instance, it
        /// reopens the connection from the current DbPath.
        /// </summary>
        public static void Open()
        {
            Instance.OpenReal();
        }

        /// <summary>
        /// Called with no instance, this first creates and opens one and then closes it. After it,
        /// the next Instance read opens a fresh connection that picks up any DbPath set in between.
        /// </summary>
        public static void Close()
        {
            Instance.CloseReal();
            // Clearing the field after closing makes the next Instance read build a new object
            // instead of returning one whose connection is null.
            _instance = null;
        }

        /// <summary>
        /// Путь к базе
        /// </summary>
        public static string DbPath
        {
            get
            {
                return _dbPath;
            }
            // Private, so SetDbPath is the only writer.
            private set
            {
                _dbPath = value;
            }
        }

        /// <summary>
        /// Chooses the database file path and stores it in DbPath without opening anything. A
        /// non-empty baseDirectory is used and created if missing; when it is empty, or its
        /// creation throws, the error is logged and the path falls back to the DocExchange folder
        /// under the roaming application-data folder. Example: "D:\data" gives
        /// "D:\data\database.sqlite", an empty argument gives
        /// "&lt;AppData&gt;\DocExchange\database.sqlite", and test mode appends ".test" to either.
        /// </summary>
        public static void SetDbPath(string baseDirectory)
        {
            // True here means the given directory cannot be used and the application-data fallback
            // must be taken.
            bool ok = false;
            if (!string.IsNullOrEmpty(baseDirectory))
            {
                // An existing directory is used as it is, with no check that it can be written to.
                if (!Directory.Exists(baseDirectory))
                {
                    //Создать папку
                    try
                    {
                        Directory.CreateDirectory(baseDirectory);
                    }
                    catch (Exception ex)
                    {
                        LogAdapter.LogError(ex);
                        // A failed creation is only logged and switches on the fallback, so the
                        // caller gets no exception from it.
                        ok = true;
                    }
                }
            }
            else
            {
                // An empty or null argument goes straight to the fallback.
                ok = true;
            }
            // Путь к папке
            string dir = baseDirectory;
            if (ok)
            {
                // Папка для данных пользователя
                string localAp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

                // Папка программы 
                dir = Path.Combine(localAp, ProgramFolder);
                if (!Directory.Exists(dir))
                {
                    // This creation is outside any try block, so a failure here reaches the
                    // caller.
                    Directory.CreateDirectory(dir);
                }
            }
            //Путь к файлу
            string path = Path.Combine(dir, dbName);
            // The suffix goes on the full file path, so test and normal databases sit side by side
            // in the same folder.
            if (IsTest)
            {
                path = path + ".test";
            }

            DbPath = path;
        }



        /// <summary>
        /// Метод проверяет наличие таблицы по указанному имени
        /// </summary>
        /// <param name="name">имя таблицы</param>
        /// <returns></returns>
        private bool TableIsNotExists(string name)
        {
            // Looks the name up in sqlite_master; ExecuteScalar returns null when no row matches,
            // so true means the table is absent.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT name FROM sqlite_master WHERE type='table' AND name=@tname";
                comm.Parameters.AddWithValue("@tname", name);
                comm.CommandType = System.Data.CommandType.Text;
                return string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Creates the file if it is missing, opens a connection, and then creates each of the five
        /// tables, with its indexes and any trigger, only when that table is absent. Tables already
        /// present are left untouched, so a column or index added to a CREATE statement here does
        /// not reach existing database files. It relies on DbPath having been set and replaces any
        /// connection that is already open.
        /// </summary>
        public void OpenReal()
        {
            // The old connection is closed and disposed before the field is overwritten.
            if (SqliteConnection != null)
                CloseReal();
            string path = DbPath;
            if (!File.Exists(path))
            {
                // An empty file is created first; the tables are added below once the connection
                // is open.
                SQLiteConnection.CreateFile(path);
            }
            SQLiteFactory fact = new SQLiteFactory();
            if (fact == null)
            {
                throw new Exception("Невозможно создать SQLiteFactory, возможно нет библиотеки System.Data.SQLite");
            }
            // Both the factory and the connection are checked, and a failure stops the method
            // before any table is touched.
            SqliteConnection = fact.CreateConnection() as SQLiteConnection;
            if (SqliteConnection == null)
            {
                throw new Exception("Невозможно создать подключение");
            }
            // The path is placed into the connection string as is.
            SqliteConnection.ConnectionString = @"Data Source = " + path;
            SqliteConnection.Open();

            // Each block creates its table and then its indexes, so the indexes only run on a
            // table just created here.
            if (TableIsNotExists("analogs"))
            {
                ExecuteNonQuery(@"CREATE TABLE [analogs] (
                    [ID] char(36) PRIMARY KEY NOT NULL, 
                    [idRemoute] char(36) NOT NULL,
                    [idLocal] char(36) NOT NULL,
                    [inn] char(20) NOT NULL,
                    [unitNameRemoute] char(10) NOT NULL,
                    [unitNameLocal] char(10) NOT NULL,
                    [NameRemoute] char(512) NOT NULL,
                    [State] int(32) NOT NULL DEFAULT 0,
                    [DateLastChange] DATETIME DEFAULT CURRENT_TIMESTAMP
                    );");
                ExecuteNonQuery(@"CREATE INDEX [analogs_idRemoute] ON [analogs](idRemoute)");
                ExecuteNonQuery(@"CREATE INDEX [analogs_inn] ON [analogs](inn)");
                ExecuteNonQuery(@"CREATE INDEX [analogs_unitNameRemoute] ON [analogs](unitNameRemoute)");
                ExecuteNonQuery(@"CREATE INDEX [analogs_ID] ON [analogs](ID)");
                // Stamps DateLastChange on every update; on insert the column default sets it.
                ExecuteNonQuery(@"CREATE TRIGGER [update_analogs_change] BEFORE UPDATE ON [analogs] BEGIN UPDATE [analogs] SET [DateLastChange] = DATETIME('now') WHERE rowid = new.rowid; END;");
            }

            if (TableIsNotExists("sendedDocuments"))
            {
                // Holds only document IDs and has no unique constraint, so repeated inserts of one
                // ID all stay.
                ExecuteNonQuery(@"CREATE TABLE [sendedDocuments] (
                                                    [idLocal] char(36) NOT NULL
                                );");
                ExecuteNonQuery(@"CREATE INDEX [sendedDocuments_idLocal] ON [sendedDocuments](idLocal)");
            }

            if (TableIsNotExists("pubKeys"))
            {
                // The inn column is indexed but not unique; AddOrUpdateKey checks for an existing
                // row first to keep one row per INN.
                ExecuteNonQuery(@"CREATE TABLE [pubKeys] (
                                    [inn] char(20) NOT NULL,
                                    [pkey] text
                                );");
                ExecuteNonQuery(@"CREATE INDEX [pubKeys_idLocal] ON [pubKeys](inn)");
            }

            if (TableIsNotExists("keyValueStorage"))
            {
                // The keyName column is indexed but not unique; SetOption checks for an existing
                // row first to keep one row per key.
                ExecuteNonQuery(@"CREATE TABLE [keyValueStorage] (
                                    [keyName] char(20) NOT NULL,
                                    [value] text
                                );");
                ExecuteNonQuery(@"CREATE INDEX [keyValueStorage_idLocal] ON [keyValueStorage](keyName)");
            }

            if (TableIsNotExists("analogsConterparts"))
            {
                // Every query on this table filters by isOrganization, so counterpart and
                // organization rows share the table without mixing.
                ExecuteNonQuery(@"CREATE TABLE [analogsConterparts] (
                    [ID] char(36) PRIMARY KEY NOT NULL, 
                    [innRemoute] char(36) NOT NULL,
                    [nameRemoute] char(512) NOT NULL,
                    [innLocal] char(36) NOT NULL,
                    [nameLocal] char(512) NOT NULL,
                    [State] int(32) NOT NULL DEFAULT 0,
                    [isOrganization] BOOLEAN,
                    [DateLastChange] DATETIME DEFAULT CURRENT_TIMESTAMP
                    );");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_innRemoute]     ON [analogsConterparts](innRemoute)");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_nameRemoute]    ON [analogsConterparts](nameRemoute)");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_innLocal]       ON [analogsConterparts](innLocal)");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_nameLocal]      ON [analogsConterparts](nameLocal)");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_ID]             ON [analogsConterparts](ID)");
                ExecuteNonQuery(@"CREATE INDEX [analogsConterparts_isOrganization] ON [analogsConterparts](isOrganization)");
                // Blocks duplicate rows of the same full combination, including rows with blank
                // sides; two rows that differ in any one of the five columns are still allowed.
                ExecuteNonQuery(@"CREATE UNIQUE INDEX [analogsConterparts_uniq]    ON [analogsConterparts](innLocal, nameLocal, innRemoute,nameRemoute, isOrganization)");
                ExecuteNonQuery(@"CREATE TRIGGER [update_analogs_conterpart_change] BEFORE UPDATE ON [analogsConterparts] BEGIN UPDATE [analogsConterparts] SET [DateLastChange] = DATETIME('now') WHERE rowid = new.rowid; END;");
            }
        }

        /// <summary>
        /// Each step sits in its own empty catch, so a failure or a null connection does not stop
        /// the next one; the field always ends as null, which OpenReal treats as not open.
        /// </summary>
        public void CloseReal()
        {
            try
            {
                SqliteConnection.Close();
            }
            catch { };
            try
            {
                SqliteConnection.Dispose();
            }
            catch { };
            try
            {
                SqliteConnection = null;
            }
            catch { };
        }

        /// <summary>
        /// Runs a statement without parameters on the shared connection; here it serves the schema
        /// statements in OpenReal.
        /// </summary>
        private void ExecuteNonQuery(string qw)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = qw;
                comm.CommandType = CommandType.Text;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получить аналог номенклатуры
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="idRemoute">Идентификатор формы</param>
        /// <param name="unitNameRemoute">Еденица измерения</param>
        /// <returns></returns>
        public NomenclatureAnalog GetAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            // Inputs are trimmed, like the values written by AddAnalog and UpdateAnalog, so
            // surrounding spaces never break a match; a null argument fails at Trim and is wrapped
            // below.
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    // Rows with a blank local id or unit are skipped, so a row not yet filled in
                    // counts as no analog.
                    comm.CommandText = @"SELECT idLocal, unitNameLocal  FROM analogs WHERE idRemoute = @id AND unitNameRemoute = @unitNameRemoute AND inn = @inn AND idLocal <> '' AND unitNameLocal <> ''";
                    comm.Parameters.AddWithValue("@id", idRemoute.Trim());
                    comm.Parameters.AddWithValue("@inn", inn.Trim());
                    comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                    comm.CommandType = System.Data.CommandType.Text;
                    using (SQLiteDataReader r = comm.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            return new NomenclatureAnalog() { IdLocal = (r["idLocal"] as string), UnitNameLocal = (r["unitNameLocal"] as string) };
                        }
                        else
                        {
                            // Unlike GetConterpartAnalog, a missing analog raises an exception; it
                            // is caught below and wrapped, so callers always see
                            // RepositoryException.
                            throw new Exception(String.Format("Не найден аналог для номенклатуры: id={0}, unit={1}, inn={2}", idRemoute, unitNameRemoute, inn));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось получить список аналогов. ИНН: {0}", inn);
            }
        }

        /// <summary>
        /// The scalar is idLocal, so a row whose local id is empty reads as false even though it
        /// exists, while an empty local unit does not affect the answer.
        /// </summary>
        public bool HaveAnalogPosition(string inn, string idRemoute, string unitNameRemoute)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idLocal FROM analogs WHERE idRemoute = @id AND unitNameRemoute = @unitNameRemoute AND inn = @inn";


                comm.Parameters.AddWithValue("@id", idRemoute.Trim());
                                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Существует ли аналог в базе
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="idRemoute">Идентификатор формы</param>
        /// <param name="unitNameRemoute">Еденица измерения</param>
        /// <returns></returns>
        public bool HaveAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            // Shares its conditions with GetAnalog, so true means GetAnalog finds the analog for
            // the same arguments. Errors, including a null argument at Trim, are wrapped in
            // RepositoryException.
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    comm.CommandText = @"SELECT idLocal FROM analogs WHERE idRemoute = @id AND unitNameRemoute = @unitNameRemoute AND inn = @inn AND idLocal <> ''  AND unitNameLocal <> ''";
                    comm.Parameters.AddWithValue("@id", idRemoute.Trim());
                    comm.Parameters.AddWithValue("@inn", inn.Trim());
                    comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                    comm.CommandType = System.Data.CommandType.Text;
                    return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
                }
            }
            catch (Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось проверить наличие аналога в базе. ИНН: {0}", inn);
            }
        }

        /// <summary>
        /// Существует ли в базе запись о SECTION с указанными параметрами
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="idRemoute">Идентификатор формы</param>
        /// <param name="unitNameRemoute">Еденица измерения</param>
        /// <returns></returns>
        public bool HaveRecordAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            // Counts rows whatever their local side holds. The scalar is idRemoute, so when
            // idRemoute trims to "" even an existing row reports false.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idRemoute FROM analogs WHERE idRemoute = @id AND unitNameRemoute = @unitNameRemoute AND inn = @inn";
                comm.Parameters.AddWithValue("@id", idRemoute.Trim());
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Существует ли аналог в базе
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="idLocal">Локальный ид секции</param>
        /// <param name="unitNameLocal">Ед. изм секции</param>
        /// <returns></returns>
        public bool HaveAnalogLocal(string inn, string idLocal, string unitNameLocal)
        {
            // Reverse check from the local side; true means a row with a filled remote id and unit
            // exists for this local id, unit and INN.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idRemoute FROM analogs WHERE idLocal = @idLocal AND unitNameLocal= @unitNameLocal AND inn = @inn AND idRemoute <> ''  AND unitNameRemoute <> ''";
                comm.Parameters.AddWithValue("@idLocal", idLocal.Trim());
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameLocal", unitNameLocal.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Существует ли в базе запись о SECTION с указанными параметрами
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <param name="idLocal">Локальный ид секции</param>
        /// <param name="unitNameLocal">Ед. изм секции</param>
        /// <returns></returns>
        public bool HaveRecordAnalogLocal(string inn, string idLocal, string unitNameLocal)
        {
            // Returns the matched idRemoute, so a row with an empty remote id reads as absent.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idRemoute FROM analogs WHERE idLocal = @idLocal AND unitNameLocal= @unitNameLocal AND inn = @inn";
                comm.Parameters.AddWithValue("@idLocal", idLocal.Trim());
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameLocal", unitNameLocal.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Добавить аналог
        /// </summary>
        /// <param name="inn">Инн организации</param>
        /// <param name="idRemoute">id формы</param>
        /// <param name="unitNameRemoute">ед. изм формы</param>
        /// <param name="idLocal">Локальный ид секции</param>
        /// <param name="unitNameLocal">Ед. изм секции</param>
        /// <param name="NameRemoute">Наименование формы</param>
        public void AddAnalog(string inn, string idRemoute, string unitNameRemoute, string idLocal, string unitNameLocal, string NameRemoute)
        {
            // Returns quietly when a complete analog already exists. A row with the same remote
            // key but a blank local side does not stop the insert, because analogs has no unique
            // index on those columns; SaveOrUpadateAnalog checks HaveRecordAnalog instead and
            // updates such a row.
            try
            {
                if (HaveAnalog(inn, idRemoute, unitNameRemoute))
                {
                    return;
                }
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    comm.CommandText = @"INSERT INTO analogs(ID, inn, idRemoute, unitNameRemoute, idLocal, unitNameLocal, NameRemoute) 
                                                VALUES(@ID, @inn, @idRemoute, @unitNameRemoute, @idLocal, @unitNameLocal, @NameRemoute)";

                    comm.Parameters.AddWithValue("@ID", Guid.NewGuid().ToString());
                    // Values are stored trimmed so that the trimmed lookups above match them.
                    comm.Parameters.AddWithValue("@inn", inn.Trim());
                    comm.Parameters.AddWithValue("@idRemoute", idRemoute.Trim());
                    comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                    comm.Parameters.AddWithValue("@idLocal", idLocal.Trim());
                    comm.Parameters.AddWithValue("@unitNameLocal", unitNameLocal.Trim());
                    comm.Parameters.AddWithValue("@NameRemoute", NameRemoute.Trim());
                    comm.CommandType = System.Data.CommandType.Text;
                    // State and DateLastChange are not set here and take their column defaults.
                    comm.ExecuteNonQuery();
                }
            }catch(RepositoryException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new RepositoryException(ex, "Не удалось добавить аналог. ИНН: {0}", inn);
            }
        }

        /// <summary>
        /// Получить все аналоги по ИНН
        /// </summary>
        /// <param name="inn">ИНН</param>
        /// <returns></returns>
        public NomenclatureAnalog[] GetAnalogsByINN(string inn)
        {
            // Returns every row for the INN, including rows not yet filled in, sorted by local id;
            // an INN with no rows gives an empty array.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT inn,idRemoute,idLocal,unitNameRemoute,unitNameLocal,NameRemoute 
                                        FROM analogs 
                                        WHERE inn = @inn
                                        ORDER BY idLocal";
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                List<NomenclatureAnalog> lst = new List<NomenclatureAnalog>();
                using (SQLiteDataReader r = comm.ExecuteReader())
                {
                    while (r.Read())
                    {
                        NomenclatureAnalog row = new NomenclatureAnalog()
                        {
                            IdRemoute = (r["idRemoute"] as string),
                            IdLocal = (r["idLocal"] as string),
                            UnitNameRemoute = (r["unitNameRemoute"] as string),
                            UnitNameLocal = (r["unitNameLocal"] as string),
                            INN = (r["inn"] as string),
                            NameRemoute = (r["NameRemoute"] as string)
                        };
                        lst.Add(row);
                    }
                }
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Removes every row with this remote key if there is more than one.
        /// </summary>
        public void DeleteAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"DELETE FROM analogs WHERE idRemoute=@idRemoute AND inn=@inn AND unitNameRemoute=@unitNameRemoute";
                comm.Parameters.AddWithValue("@idRemoute", idRemoute.Trim());
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameRemoute", unitNameRemoute.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Список ИНН в аналогах
        /// </summary>
        /// <returns></returns>
        public string[] GetAllINN()
        {
            // GROUP BY makes each INN appear once in the result.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT inn FROM analogs GROUP BY inn";
                comm.CommandType = System.Data.CommandType.Text;
                List<string> lst = new List<string>();
                using (SQLiteDataReader r = comm.ExecuteReader())
                {
                    while (r.Read())
                    {
                        lst.Add(r["inn"] as string);
                    }
                }
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Sets the local id and unit on every row with this remote key; NameRemoute is not
        /// changed. Each field read here must be non-null, because Trim is called on it.
        /// </summary>
        public void UpdateAnalog(NomenclatureAnalog item)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"UPDATE analogs 
                                            SET idLocal=@idLocal, unitNameLocal=@unitNameLocal 
                                            WHERE idRemoute=@idRemoute AND inn=@inn AND unitNameRemoute=@unitNameRemoute";
                comm.Parameters.AddWithValue("@idRemoute", item.IdRemoute.Trim());
                comm.Parameters.AddWithValue("@inn", item.INN.Trim());
                comm.Parameters.AddWithValue("@unitNameRemoute", item.UnitNameRemoute.Trim());
                comm.Parameters.AddWithValue("@idLocal", item.IdLocal.Trim());
                comm.Parameters.AddWithValue("@unitNameLocal", item.UnitNameLocal.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Сохранить аналог. Если нет - добавить, если есть - обновить
        /// </summary>
        /// <param name="item"></param>
        public void SaveOrUpadateAnalog(NomenclatureAnalog item)
        {
            // A null item is ignored. The choice relies on HaveRecordAnalog, which also counts
            // rows with a blank local side, so filling in such a row updates it instead of adding
            // another.
            if (item != null)
            {
                if (HaveRecordAnalog(item.INN, item.IdRemoute, item.UnitNameRemoute))
                {
                    UpdateAnalog(item);
                }
                else
                {
                    AddAnalog(item.INN, item.IdRemoute, item.UnitNameRemoute, item.IdLocal, item.UnitNameLocal, item.NameRemoute);
                }
            }
        }

        /// <summary>
        /// Заменяет номенклатуру на номенклатуру указанного контрагента
        /// </summary>
        /// <param name="inn"></param>
        /// <param name="line"></param>
        public void OverideAnalog(string inn, ExchangeDocumentLine line)
        {
            // Rewrites one document line in place, from the local nomenclature id and unit to the
            // counterpart's remote ones, found by local id, local unit and INN. A line without a
            // complete mapping raises DocExchangeException and stays unchanged. Example: local id
            // "A1" with unit "pcs", and a row mapping them to "R9" and "box", turn the line into
            // id "R9", unit "box". The line's values are trimmed for the lookup, but the values
            // written back are the stored ones.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idRemoute,unitNameRemoute FROM analogs WHERE idLocal = @idLocal AND unitNameLocal = @unitNameLocal AND inn = @inn AND idRemoute <> '' AND unitNameRemoute <> ''";
                comm.Parameters.AddWithValue("@idLocal", line.Nomenclature.Id.Trim());
                comm.Parameters.AddWithValue("@inn", inn.Trim());
                comm.Parameters.AddWithValue("@unitNameLocal", line.Unit.Name.Trim());
                comm.CommandType = System.Data.CommandType.Text;
                using (SQLiteDataReader r = comm.ExecuteReader())
                {
                    if (r.Read())
                    {
                        string idRemoute = (r["idRemoute"] as string);
                        string unitNameRemoute = (r["unitNameRemoute"] as string);
                        if (string.IsNullOrEmpty(idRemoute))
                        {
                            throw new DocExchangeException("Не указанно соотвецтвие вашей номенклатуры для контрагента инн:{0}, {1}({2}) - {3}", inn, line.Nomenclature.Name, line.Unit.Name, line.Nomenclature.Id);
                        }
                        else
                            if (string.IsNullOrEmpty(unitNameRemoute))
                            {
                                throw new DocExchangeException("Не указанно соотвецтвие вашей еденицы измерения номенклатуры для контрагента инн:{0}, {1}({2}) - {3}", inn, line.Nomenclature.Name, line.Unit.Name, line.Nomenclature.Id);
                            }
                        else
                        {
                            // Both fields change together only after both checks pass, so the line
                            // is never left half converted.
                            line.Nomenclature.Id = idRemoute;
                            line.Unit.Name = unitNameRemoute;
                        }
                    }
                    else
                    {
                        // The query already excludes rows with a blank remote side, so such a row
                        // is reported here as not found.
                        throw new DocExchangeException("Не найден аналог вашей номенклатуры для контрагента инн:{0}, {1}({2}) - {3}", inn, line.Nomenclature.Name, line.Unit.Name, line.Nomenclature.Id);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////
        ///Реализация статусов документов
        ////////////////////////////////////////////////////////
        /// <summary>
        /// Был ли документ с указанным ID отправлен
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool LocalDocumentIsSended(string id)
        {
            // Logs the found id, or null when the document is not recorded, on every call.
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT idLocal FROM sendedDocuments WHERE idLocal=@idLocal";
                comm.Parameters.AddWithValue("@idLocal", id);
                comm.CommandType = System.Data.CommandType.Text;
                string idLocal = comm.ExecuteScalar() as string;
                LogAdapter.LogDebug("Отправлен документ : {0}", idLocal);
                return !string.IsNullOrEmpty(idLocal);
            }
        }

        /// <summary>
        /// Appends a row for the id with no duplicate check; LocalDocumentIsSended only tests
        /// presence, so repeated calls do not change its answer.
        /// </summary>
        public void SetlocalDocIsProcessed(string id)
        {
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    comm.CommandText = @"INSERT INTO  sendedDocuments(idLocal) VALUES(@idLocal)";
                    comm.Parameters.AddWithValue("@idLocal", id);
                    comm.CommandType = System.Data.CommandType.Text;
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ////////////////////////////////////////////////////////
        ////Хранение публичных ключей                       ////
        ////////////////////////////////////////////////////////   
        public void AddOrUpdateKey(string inn, string pkey)
        {
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    // The existence check runs before the command text is chosen, so an existing
                    // INN has its key replaced in every row with that INN, and a new INN gets a
                    // single inserted row.
                    if (KeyIsExists(inn))
                    {
                        comm.CommandText = @"UPDATE pubKeys SET pkey=@pkey WHERE inn=@inn";
                    }
                    else
                    {
                        comm.CommandText = @"INSERT INTO pubKeys(pkey,inn) VALUES(@pkey, @inn)";
                    }
                    comm.Parameters.AddWithValue("@inn", inn);
                    comm.Parameters.AddWithValue("@pkey", pkey);
                    comm.CommandType = System.Data.CommandType.Text;
                    comm.ExecuteNonQuery();
                }
            }
            catch (RepositoryException ex)
            {
                throw new RepositoryException("Не удалось обновить публичный ключ", ex);
            }
        }

        /// <summary>
        /// The scalar is the stored inn, so an empty inn reads as not existing.
        /// </summary>
        public bool KeyIsExists(string inn)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT inn FROM pubKeys WHERE inn=@inn";
                comm.Parameters.AddWithValue("@inn", inn);
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// Returns null when no key is stored for the INN; with several rows, the first one read is
        /// used.
        /// </summary>
        public string GetPublicKey(string inn)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT pkey FROM pubKeys WHERE inn=@inn";
                comm.Parameters.AddWithValue("@inn", inn);
                comm.CommandType = System.Data.CommandType.Text;
                return comm.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Removes every key row for the INN.
        /// </summary>
        public void DeletePublicKey(string inn)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"DELETE FROM pubKeys WHERE inn=@inn";
                comm.Parameters.AddWithValue("@inn", inn);
                comm.CommandType = System.Data.CommandType.Text;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Empties the whole key table in one statement.
        /// </summary>
        public void ClearPublicKeys()
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"DELETE FROM pubKeys";
                comm.CommandType = System.Data.CommandType.Text;
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists each stored INN once, in the order SQLite groups them.
        /// </summary>
        public string[] GetAllKeys()
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT inn FROM pubKeys GROUP BY inn";
                comm.CommandType = System.Data.CommandType.Text;
                List<string> lst = new List<string>();
                using (SQLiteDataReader r = comm.ExecuteReader())
                {
                    while (r.Read())
                    {
                        lst.Add(r["inn"] as string);
                    }
                }
                return lst.ToArray();
            }
        }

        ////////////////////////////////////////////////////////
        /// Хранение ключ-значение
        ////////////////////////////////////////////////////////   
        public string GetOption(string keyName)
        {
            // Returns null when the key is missing; any database error is rethrown as a plain
            // Exception with the original as inner exception.
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    comm.CommandText = @"SELECT value FROM keyValueStorage WHERE keyName=@keyName";
                    comm.Parameters.AddWithValue("@keyName", keyName);
                    comm.CommandType = System.Data.CommandType.Text;
                    return comm.ExecuteScalar() as string;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Не удалось получить ключ по имени", ex);
            }
        }

        public void SetOption(string keyName, string value)
        {
            try
            {
                using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
                {
                    // Checks HaveOption and then updates or inserts, so one row per key name is
                    // kept as long as every write goes through this method.
                    if (HaveOption(keyName))
                    {
                        comm.CommandText = @"UPDATE keyValueStorage SET value=@value WHERE keyName=@keyName";
                    }
                    else
                    {
                        comm.CommandText = @"INSERT INTO keyValueStorage(keyName,value) VALUES(@keyName, @value)";
                    }
                    comm.Parameters.AddWithValue("@value", value);
                    comm.Parameters.AddWithValue("@keyName", keyName);
                    comm.CommandType = System.Data.CommandType.Text;
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Не удалось добавить ключ шифрования", ex);
            }
        }

        /// <summary>
        /// The scalar is the key name itself, so an empty key name reads as absent.
        /// </summary>
        public bool HaveOption(string keyName)
        {
            using (SQLiteCommand comm = new SQLiteCommand(SqliteConnection))
            {
                comm.CommandText = @"SELECT keyName FROM keyValueStorage WHERE keyName=@keyName";
                comm.Parameters.AddWithValue("@keyName", keyName);
                comm.CommandType = System.Data.CommandType.Text;
                return !string.IsNullOrEmpty(comm.ExecuteScalar() as string);
            }
        }
    }
}
