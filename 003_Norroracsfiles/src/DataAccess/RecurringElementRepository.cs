/*
 * Stores, changes and reads back recurring elements in SQLite, opening a fresh connection from the
 * profile name in every method. Each element row keeps the IDs of its previous and next element,
 * and the methods only write the links they are given. Adding or deleting one element goes with a
 * list of neighbours whose stored rows are rewritten to match. AddRecurringElement does its insert
 * and rewrites in one transaction. DeleteRecurringElement commits its delete first and then calls
 * UpdateRecurringElements, which rewrites the neighbours in a second transaction.
 * GetAllRecurringElements rebuilds every row as a RecurringElement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

using NorroRa.Models;

namespace NorroRa.DataAccess
{
    /// <summary>
    /// Holds no fields, so no state survives between calls and instances are interchangeable; each
    /// method sets up and closes its own connection.
    /// </summary>
    public class RecurringElementRepository
    {
        /// <summary>
        /// Used to add a custom recurring element to the database
        /// </summary>
        /// <param name="elementToAdd"> RecurringElement to add to the database </param>
        /// <param name="elementsToUpdate"> List of other RecurringElements that must be updated to incorporate the new element </param>
        /// <param name="profileName"> Name of the profile the recurring element is being added to </param>
        public void AddRecurringElement(RecurringElement elementToAdd, List<RecurringElement> elementsToUpdate, string profileName)
        {
            // The connection string comes from profileName on every call, so the profile given
            // here decides which database the insert and the neighbour updates go to.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                // The insert and all neighbour updates share this transaction: if any
                // ExecuteNonQuery throws, Commit is never reached and the uncommitted transaction
                // is rolled back when disposed, so the new row is never stored without its
                // relinked neighbours.
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    // One command object serves the insert and every update; only CommandText and
                    // the parameters change between statements.
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        // Add the element
                        cmd.CommandText = "INSERT INTO RecurringElements " +
                                            "(ID, TimelineID, PreviousElementID, NextElementID, " +
                                                "IsEnabled, " +
                                                "SelectionBehavior, NumberOfRandomSelections, AllowSameTaskToBeSelectedMultipleTimes, " +
                                                "InitialDelay, RepeatInterval, IsInitialDelayDifferentThanRepeatInterval, " +
                                                "IsPauseMainTimelineEnabled, IsWaitForTaskFinishEnabled) " +
                                            "VALUES (@paramID, @paramTimelineID, @paramPreviousElementID, @paramNextElementID, " +
                                                "@paramIsEnabled, " +
                                                "@paramSelectionBehavior, @paramNumberOfRandomSelections, @paramAllowSameTaskToBeSelectedMultipleTimes, " +
                                                "@paramInitialDelay, @paramRepeatInterval, @paramIsInitialDelayDifferentThanRepeatInterval, " +
                                                "@paramIsPauseMainTimelineEnabled, @paramIsWaitForTaskFinishEnabled)";
                        // The link fields are written exactly as they are on the object, so the
                        // caller must set the new element's PreviousElementID and NextElementID
                        // before calling; nothing here works out positions.
                        cmd.Parameters.Add(new SQLiteParameter("@paramID", elementToAdd.ID));
                        cmd.Parameters.Add(new SQLiteParameter("@paramTimelineID", elementToAdd.TimelineID));
                        cmd.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", elementToAdd.PreviousElementID));
                        cmd.Parameters.Add(new SQLiteParameter("@paramNextElementID", elementToAdd.NextElementID));

                        cmd.Parameters.Add(new SQLiteParameter("@paramIsEnabled", elementToAdd.IsEnabled));
                        
                        // The enum is stored as its integer value, and GetAllRecurringElements
                        // casts that integer back to SelectionOption, so a stored 2 reads back as
                        // whichever member has the value 2 at that time.
                        cmd.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", (int)elementToAdd.SelectionBehavior));
                        cmd.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", elementToAdd.NumberOfRandomSelections));
                        cmd.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", elementToAdd.AllowSameTaskToBeSelectedMultipleTimes));
                        
                        cmd.Parameters.Add(new SQLiteParameter("@paramInitialDelay", elementToAdd.InitialDelay));
                        cmd.Parameters.Add(new SQLiteParameter("@paramRepeatInterval", elementToAdd.RepeatInterval));
                        cmd.Parameters.Add(new SQLiteParameter("@paramIsInitialDelayDifferentThanRepeatInterval", elementToAdd.IsInitialDelayDifferentThanRepeatInterval));
                        
                        cmd.Parameters.Add(new SQLiteParameter("@paramIsPauseMainTimelineEnabled", elementToAdd.IsPauseMainTimelineEnabled));
                        cmd.Parameters.Add(new SQLiteParameter("@paramIsWaitForTaskFinishEnabled", elementToAdd.IsWaitForTaskFinishEnabled));

                        // The insert runs before the updates, so within the transaction the
                        // neighbours are relinked to a row that already exists.
                        cmd.ExecuteNonQuery();


                        // Update the previous and next IDs of the other elements
                        foreach (var otherElement in elementsToUpdate)
                        {
                            // Every column except ID is overwritten, not just the links, so each
                            // object in elementsToUpdate must be a full up-to-date copy of its
                            // row; an empty list leaves only the insert.
                            cmd.CommandText = "UPDATE RecurringElements SET [TimelineID] = @paramTimelineID, " +
                                                                                "[PreviousElementID] = @paramPreviousElementID, " +
                                                                                "[NextElementID] = @paramNextElementID, " +
                                                                                "[IsEnabled] = @paramIsEnabled, " +
                                                                                "[SelectionBehavior] = @paramSelectionBehavior, " +
                                                                                "[NumberOfRandomSelections] = @paramNumberOfRandomSelections, " +
                                                                                "[AllowSameTaskToBeSelectedMultipleTimes] = @paramAllowSameTaskToBeSelectedMultipleTimes, " +
                                                                                "[InitialDelay] = @paramInitialDelay, " +
                                                                                "[RepeatInterval] = @paramRepeatInterval, " +
                                                                                "[IsInitialDelayDifferentThanRepeatInterval] = @paramIsInitialDelayDifferentThanRepeatInterval, " +
                                                                                "[IsPauseMainTimelineEnabled] = @paramIsPauseMainTimelineEnabled, " +
                                                                                "[IsWaitForTaskFinishEnabled] = @paramIsWaitForTaskFinishEnabled " +
                                                                                "WHERE ID=@paramID";
                            // The row is found by ID alone; if no row has this ID the UPDATE
                            // changes nothing and raises no error.
                            cmd.Parameters.Add(new SQLiteParameter("@paramID", otherElement.ID));
                            cmd.Parameters.Add(new SQLiteParameter("@paramTimelineID", otherElement.TimelineID));
                            cmd.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", otherElement.PreviousElementID));
                            cmd.Parameters.Add(new SQLiteParameter("@paramNextElementID", otherElement.NextElementID));

                            cmd.Parameters.Add(new SQLiteParameter("@paramIsEnabled", otherElement.IsEnabled));

                            cmd.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", otherElement.SelectionBehavior));
                            cmd.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", otherElement.NumberOfRandomSelections));
                            cmd.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", otherElement.AllowSameTaskToBeSelectedMultipleTimes));

                            cmd.Parameters.Add(new SQLiteParameter("@paramInitialDelay", otherElement.InitialDelay));
                            cmd.Parameters.Add(new SQLiteParameter("@paramRepeatInterval", otherElement.RepeatInterval));
                            cmd.Parameters.Add(new SQLiteParameter("@paramIsInitialDelayDifferentThanRepeatInterval", otherElement.IsInitialDelayDifferentThanRepeatInterval));

                            cmd.Parameters.Add(new SQLiteParameter("@paramIsPauseMainTimelineEnabled", otherElement.IsPauseMainTimelineEnabled));
                            cmd.Parameters.Add(new SQLiteParameter("@paramIsWaitForTaskFinishEnabled", otherElement.IsWaitForTaskFinishEnabled));

                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commit transaction
                    trans.Commit();
                }
                // Close connection
                conn.Close();
            }
        }


        /// <summary>
        /// Used to remove a recurring element from the database, and to update the remaining elements in the database if necessary
        /// </summary>
        /// <param name="elementToDelete"> The element that was deleted from the task definition </param>
        /// <param name="elementsToUpdate"> List of RecurringElements whose links now need to be updated </param>
        /// <param name="profileName"> Name of the profile of the task definition the RecurringElement is contained in</param>
        public void DeleteRecurringElement(RecurringElement elementToDelete, List<RecurringElement> elementsToUpdate, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        // Only the one row with this ID is removed; if no row matches, nothing is
                        // deleted and no error is raised.
                        cmd.CommandText = "DELETE FROM RecurringElements WHERE (ID) = (@paramID)";
                        cmd.Parameters.Add(new SQLiteParameter("@paramID", elementToDelete.ID));
                        cmd.ExecuteNonQuery();
                    }
                    // The delete is committed here, on its own, before the neighbours are touched.
                    trans.Commit();
                }
                conn.Close();
            }

            // The neighbours are rewritten afterwards on a new connection and transaction; if that
            // call throws, the delete above stays committed while the remaining rows keep their
            // old links.
            UpdateRecurringElements(elementsToUpdate, profileName);
        }


        /// <summary>
        /// Used to delete RecurringElements from the database
        /// </summary>
        /// <param name="elements"> List of RecurringElements to delete, all in a single connection and transaction </param>
        /// <param name="profileName"> Name of the profile the RecurringElements belong to </param>
        public void DeleteRecurringElements(List<RecurringElement> elements, string profileName)
        {
            {
                // All deletes share one transaction, so a failure partway rolls back those already
                // done; an empty list opens, commits and closes without changing anything.
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
                {
                    conn.Open();

                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // Only each element's ID is used; no other rows are relinked, so any
                            // remaining rows that pointed at these elements keep those IDs.
                            foreach (RecurringElement element in elements)
                            {
                                cmd.CommandText = "DELETE FROM RecurringElements WHERE (ID) = (@paramID)";
                                cmd.Parameters.Add(new SQLiteParameter("@paramID", element.ID));
                                cmd.ExecuteNonQuery();
                            }
                        }

                        trans.Commit();
                    }
                    conn.Close();
                }
            }
            
        }


        /// <summary>
        /// Used to update a given list of RecurringElements in the database
        /// </summary>
        /// <param name="elements"> List of RecurringElements to update, all in a single connection and transaction </param>
        /// <param name="profileName"> Name of the profile the RecurringElements belong to </param>
        public void UpdateRecurringElements(List<RecurringElement> elements, string profileName)
        {
            {
                // Used by DeleteRecurringElement after its delete, and usable alone whenever
                // stored rows must be brought in line with their objects.
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
                {
                    // Open connection and begin transaction
                    conn.Open();

                    // Using the same connection and transaction, update the remaining elements if necessary
                    using (SQLiteTransaction updateElementsTransaction = conn.BeginTransaction())
                    {
                        // Every element in the list is rewritten inside the one transaction opened
                        // above, so either all of them change or none do.
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // Update the previous and next IDs of the other elements
                            foreach (RecurringElement otherElement in elements)
                            {
                                // A full-row overwrite keyed by ID: each field on the object
                                // replaces the stored value, so a stale object undoes changes made
                                // to that row elsewhere.
                                cmd.CommandText = "UPDATE RecurringElements SET [TimelineID] = @paramTimelineID, " +
                                                                                    "[PreviousElementID] = @paramPreviousElementID, " +
                                                                                    "[NextElementID] = @paramNextElementID, " +
                                                                                    "[IsEnabled] = @paramIsEnabled, " +
                                                                                    "[SelectionBehavior] = @paramSelectionBehavior, " +
                                                                                    "[NumberOfRandomSelections] = @paramNumberOfRandomSelections, " +
                                                                                    "[AllowSameTaskToBeSelectedMultipleTimes] = @paramAllowSameTaskToBeSelectedMultipleTimes, " +
                                                                                    "[InitialDelay] = @paramInitialDelay, " +
                                                                                    "[RepeatInterval] = @paramRepeatInterval, " +
                                                                                    "[IsInitialDelayDifferentThanRepeatInterval] = @paramIsInitialDelayDifferentThanRepeatInterval, " +
                                                                                    "[IsPauseMainTimelineEnabled] = @paramIsPauseMainTimelineEnabled, " +
                                                                                    "[IsWaitForTaskFinishEnabled] = @paramIsWaitForTaskFinishEnabled " +
                                                                                    "WHERE ID=@paramID";
                                cmd.Parameters.Add(new SQLiteParameter("@paramID", otherElement.ID));
                                cmd.Parameters.Add(new SQLiteParameter("@paramTimelineID", otherElement.TimelineID));
                                cmd.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", otherElement.PreviousElementID));
                                cmd.Parameters.Add(new SQLiteParameter("@paramNextElementID", otherElement.NextElementID));

                                cmd.Parameters.Add(new SQLiteParameter("@paramIsEnabled", otherElement.IsEnabled));

                                cmd.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", otherElement.SelectionBehavior));
                                cmd.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", otherElement.NumberOfRandomSelections));
                                cmd.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", otherElement.AllowSameTaskToBeSelectedMultipleTimes));

                                cmd.Parameters.Add(new SQLiteParameter("@paramInitialDelay", otherElement.InitialDelay));
                                cmd.Parameters.Add(new SQLiteParameter("@paramRepeatInterval", otherElement.RepeatInterval));
                                cmd.Parameters.Add(new SQLiteParameter("@paramIsInitialDelayDifferentThanRepeatInterval", otherElement.IsInitialDelayDifferentThanRepeatInterval));

                                cmd.Parameters.Add(new SQLiteParameter("@paramIsPauseMainTimelineEnabled", otherElement.IsPauseMainTimelineEnabled));
                                cmd.Parameters.Add(new SQLiteParameter("@paramIsWaitForTaskFinishEnabled", otherElement.IsWaitForTaskFinishEnabled));

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Reached only when every update succeeded; an exception before this
                        // leaves the transaction uncommitted, and it is rolled back on dispose.
                        updateElementsTransaction.Commit();
                    }

                    // Close connection
                    conn.Close();
                }
            }

            
        }


        /// <summary>
        /// Returns every row in the RecurringElements table reached through profileName, from every
        /// timeline, with no filter and no ORDER BY; order along a timeline must be rebuilt from
        /// the Previous/Next IDs.
        /// </summary>
        public List<RecurringElement> GetAllRecurringElements(string profileName)
        {
            // Created before the connection opens, so an empty table yields an empty list, never
            // null.
            List<RecurringElement> listOfAllElements = new List<RecurringElement>();
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // Columns are later read by name, so the column order in the table does not
                    // matter, but every name read below must exist.
                    cmd.CommandText = "SELECT * FROM RecurringElements";

                    using (SQLiteDataReader recurringElementReader = cmd.ExecuteReader())
                    {
                        while (recurringElementReader.Read())
                        {
                            // The as-cast gives null when the stored value is NULL or not a
                            // string, so these IDs can come back null without an exception.
                            var id = recurringElementReader["ID"] as string;
                            var timelineID = recurringElementReader["TimelineID"] as string;
                            var previousElementID = recurringElementReader["PreviousElementID"] as string;
                            var nextElementID = recurringElementReader["NextElementID"] as string;

                            // These typed getters need a non-NULL value; a NULL in any of these
                            // columns throws and the whole read is abandoned, with no partial list
                            // returned.
                            var isEnabled = recurringElementReader.GetBoolean(recurringElementReader.GetOrdinal("IsEnabled"));
                            
                            // The integer is cast to the enum without checking, so a stored number
                            // with no matching member still becomes a SelectionOption value.
                            var selectionBehavior = (RecurringElement.SelectionOption)recurringElementReader.GetInt32(recurringElementReader.GetOrdinal("SelectionBehavior"));
                            var numberOfRandomSelections = recurringElementReader.GetInt32(recurringElementReader.GetOrdinal("NumberOfRandomSelections"));
                            var allowSameTaskToBeSelectedMultipleTimes = recurringElementReader.GetBoolean(recurringElementReader.GetOrdinal("AllowSameTaskToBeSelectedMultipleTimes"));

                            var initialDelay = recurringElementReader.GetInt32(recurringElementReader.GetOrdinal("InitialDelay"));
                            var repeatInterval = recurringElementReader.GetInt32(recurringElementReader.GetOrdinal("RepeatInterval"));
                            var isInitialDelayDifferentThanRepeatInterval = recurringElementReader.GetBoolean(recurringElementReader.GetOrdinal("IsInitialDelayDifferentThanRepeatInterval"));

                            var isPauseMainTimelineEnabled = recurringElementReader.GetBoolean(recurringElementReader.GetOrdinal("IsPauseMainTimelineEnabled"));
                            var isWaitForTaskFinishEnabled = recurringElementReader.GetBoolean(recurringElementReader.GetOrdinal("IsWaitForTaskFinishEnabled"));

                            // Arguments go in constructor order, which mirrors the column order
                            // used in the INSERT above.
                            RecurringElement recurringElement = new RecurringElement(id, timelineID, previousElementID, nextElementID, isEnabled, selectionBehavior, numberOfRandomSelections, allowSameTaskToBeSelectedMultipleTimes, initialDelay, repeatInterval, isInitialDelayDifferentThanRepeatInterval, isPauseMainTimelineEnabled, isWaitForTaskFinishEnabled);

                            listOfAllElements.Add(recurringElement);
                        }
                    }
                }
                conn.Close();
            }
            return listOfAllElements;
        }
    }
}
