/*
 * Stores TimelineElement rows in the per-profile SQLite database, with columns that include
 * PreviousElementID and NextElementID. Nothing in this code follows or checks those IDs; each row
 * is written and read exactly as the caller supplies it. Besides the element itself,
 * AddTimelineElement and DeleteTimelineElement take a list of other elements whose rows they
 * rewrite in full. AddTimelineElement does the insert and those updates in one transaction.
 * DeleteTimelineElement commits the delete first and then hands the list to
 * UpdateTimelineElements, which runs its own transaction. GetAllTimelineElements returns the raw
 * rows as objects.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;

namespace NorroRa.DataAccess
{   
    public class TimelineElementRepository
    {
        /// <summary>
        /// Inserts elementToAdd and then updates every element in elementsToUpdate, all through one
        /// command inside one transaction. The new row and the changed rows are therefore committed
        /// together, or not at all if any statement throws. Passing an empty list only inserts the
        /// element.
        /// </summary>
        public void AddTimelineElement(TimelineElement elementToAdd, List<TimelineElement> elementsToUpdate, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "INSERT INTO TimelineElements (ID, TimelineID, PreviousElementID, NextElementID, IsEnabled, SelectionBehavior, NumberOfRandomSelections, AllowSameTaskToBeSelectedMultipleTimes) VALUES (@paramID, @paramTimelineID, @paramPreviousElementID, @paramNextElementID, @paramIsEnabled, @paramSelectionBehavior, @paramNumberOfRandomSelections, @paramAllowSameTaskToBeSelectedMultipleTimes)";
                    command.Parameters.Add(new SQLiteParameter("@paramID", elementToAdd.ID));
                    command.Parameters.Add(new SQLiteParameter("@paramTimelineID", elementToAdd.TimelineID));
                    command.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", elementToAdd.PreviousElementID));
                    command.Parameters.Add(new SQLiteParameter("@paramNextElementID", elementToAdd.NextElementID));
                    command.Parameters.Add(new SQLiteParameter("@paramIsEnabled", elementToAdd.IsEnabled));
                    // SelectionBehavior is stored as the enum's integer value.
                    // GetAllTimelineElements casts that integer back to
                    // TimelineElement.SelectionOption.
                    command.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", (int)elementToAdd.SelectionBehavior));
                    command.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", elementToAdd.NumberOfRandomSelections));
                    command.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", elementToAdd.AllowSameTaskToBeSelectedMultipleTimes));
                    command.ExecuteNonQuery();

                    // Each listed element's row is overwritten, matched by ID, with all of its
                    // fields including TimelineID. An element whose ID has no row in the table is
                    // skipped by the UPDATE without any error.
                    foreach (var timelineElement in elementsToUpdate)
                    {
                        command.CommandText = "UPDATE TimelineElements SET [TimelineID] = @paramTimelineID, [PreviousElementID] = @paramPreviousElementID, [NextElementID] = @paramNextElementID, [IsEnabled] = @paramIsEnabled, [SelectionBehavior] = @paramSelectionBehavior, [NumberOfRandomSelections] = @paramNumberOfRandomSelections, [AllowSameTaskToBeSelectedMultipleTimes] = @paramAllowSameTaskToBeSelectedMultipleTimes WHERE ID = @paramID";
                        command.Parameters.Add(new SQLiteParameter("@paramID", timelineElement.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramTimelineID", timelineElement.TimelineID));
                        command.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", timelineElement.PreviousElementID));
                        command.Parameters.Add(new SQLiteParameter("@paramNextElementID", timelineElement.NextElementID));
                        command.Parameters.Add(new SQLiteParameter("@paramIsEnabled", timelineElement.IsEnabled));
                        command.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", timelineElement.SelectionBehavior));
                        command.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", timelineElement.NumberOfRandomSelections));
                        command.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", timelineElement.AllowSameTaskToBeSelectedMultipleTimes));
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// The delete is committed before UpdateTimelineElements opens a separate connection and
        /// transaction, so the two steps do not form one unit. If the update step throws, the
        /// deleted row stays deleted and the listed rows keep their earlier values.
        /// </summary>
        public void DeleteTimelineElement(TimelineElement elementToDelete, List<TimelineElement> elementsToUpdate, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "DELETE FROM TimelineElements WHERE (ID) = (@paramID)";
                    command.Parameters.Add(new SQLiteParameter("@paramID", elementToDelete.ID));
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
                con.Close();
            }

            // This runs only after the delete's connection has been disposed, so the two
            // connections are never open at the same time.
            UpdateTimelineElements(elementsToUpdate, profileName);
        }

        /// <summary>
        /// Deletes the listed rows by ID inside one transaction and touches no other row. Any
        /// PreviousElementID or NextElementID on a remaining element that names a deleted ID is
        /// left exactly as it was.
        /// </summary>
        public void DeleteTimelineElements(List<TimelineElement> elements, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    foreach (var element in elements)
                    {
                        command.CommandText = "DELETE FROM TimelineElements WHERE (ID) = (@paramID)";
                        command.Parameters.Add(new SQLiteParameter("@paramID", element.ID));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                con.Close();
            }
        }        

        /// <summary>
        /// Returns every row, in whatever order SQLite yields, as independent objects. An empty
        /// table gives an empty list. The order of the list does not follow the Previous/Next IDs.
        /// </summary>
        public List<TimelineElement> GetAllTimelineElements(string profileName)
        {

            List<TimelineElement> allTimelineElementsList = new List<TimelineElement>();
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "SELECT * FROM TimelineElements";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The four ID columns are read with the as operator, so a NULL
                            // (DBNull) or any non-string value becomes null instead of throwing.
                            // For example, a row whose PreviousElementID is NULL gives an element
                            // with PreviousElementID null. The SelectionBehavior integer is cast
                            // straight to the enum, which C# allows even for a number that matches
                            // no named member.
                            var timelineElement = new TimelineElement(reader["ID"] as string,//ID
                                                reader["TimelineID"] as string,//TimelineID
                                                reader["PreviousElementID"] as string,//PreviousElementID
                                                reader["NextElementID"] as string,//NextElementID
                                                reader.GetBoolean(reader.GetOrdinal("IsEnabled")),//IsEnabled
                                                (TimelineElement.SelectionOption)reader.GetInt32(reader.GetOrdinal("SelectionBehavior")), //SelectionBehavior
                                                reader.GetInt32(reader.GetOrdinal("NumberOfRandomSelections")), //NumberOfRandomSelections
                                                reader.GetBoolean(reader.GetOrdinal("AllowSameTaskToBeSelectedMultipleTimes")) //AllowSameTaskToBeSelectedMultipleTimes
                                                );
                            allTimelineElementsList.Add(timelineElement);
                        }
                    }
                }

                con.Close();
            }
            return allTimelineElementsList;
        }

        /// <summary>
        /// Overwrites every column except ID for each element, matched by ID, inside one
        /// transaction. Besides being public, it is the second step of DeleteTimelineElement. An
        /// empty list commits without writing anything.
        /// </summary>
        public void UpdateTimelineElements(List<TimelineElement> elements, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    foreach (var element in elements)
                    {
                        // ID appears only in the WHERE clause, so this statement can never change
                        // an element's ID. Rows with no matching ID are left untouched and raise
                        // no error.
                        command.CommandText = @"UPDATE TimelineElements SET [TimelineID] = @paramTimelineID, 
                                                                                [PreviousElementID] = @paramPreviousElementID, 
                                                                                [NextElementID] = @paramNextElementID, 
                                                                                [IsEnabled] = @paramIsEnabled, 
                                                                                [SelectionBehavior] = @paramSelectionBehavior, 
                                                                                [NumberOfRandomSelections] = @paramNumberOfRandomSelections, 
                                                                                [AllowSameTaskToBeSelectedMultipleTimes] = @paramAllowSameTaskToBeSelectedMultipleTimes 
                                                                                WHERE ID=@paramID";
                        command.Parameters.Add(new SQLiteParameter("@paramID", element.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramTimelineID", element.TimelineID));
                        command.Parameters.Add(new SQLiteParameter("@paramPreviousElementID", element.PreviousElementID));
                        command.Parameters.Add(new SQLiteParameter("@paramNextElementID", element.NextElementID));
                        command.Parameters.Add(new SQLiteParameter("@paramIsEnabled", element.IsEnabled));
                        command.Parameters.Add(new SQLiteParameter("@paramSelectionBehavior", element.SelectionBehavior));
                        command.Parameters.Add(new SQLiteParameter("@paramNumberOfRandomSelections", element.NumberOfRandomSelections));
                        command.Parameters.Add(new SQLiteParameter("@paramAllowSameTaskToBeSelectedMultipleTimes", element.AllowSameTaskToBeSelectedMultipleTimes));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                con.Close();
            }
        }
    }
}
