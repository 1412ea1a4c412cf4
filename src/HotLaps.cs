/*
 * Keeps a five-entry leaderboard of lap times in milliseconds for each of six tracks, with a
 * parallel list of names, and turns those entries into display strings. The constructor seeds each
 * local table with one-hour filler times and a single default record in slot 0. submitTime admits
 * a new time only if it beats the slowest slot. It writes the time there and swaps it upward until
 * the table is ascending again. getRecord, getScoreBoardTimes and getScoreBoardNames read the same
 * arrays by track number 1 to 6, so a time and its name must move together to keep the displayed
 * rows paired.
 */
using System;
namespace PenyFarthingRacer
{
    /// <summary>
    /// Handles the hot laps for the game, keeping the best times and names for each track
    /// and formatting them for display.
    /// </summary>
    public class HotLaps
    {
        /// <summary>
        /// The number of hot laps we are going to save
        /// </summary>
        private const int timesToStore = 5;

        /// <summary>
        /// Array which store the 5 best time for each track
        /// </summary>
        public int[] tumbledownParkTimes;
        /// <summary>
        /// Each Times array holds milliseconds in ascending order, so index 0 is the track record
        /// and index 4 is the slowest kept time. The entry at index i pairs with index i of the
        /// matching Names array.
        /// </summary>
        public int[] hillTopsTimes;
        public int[] cityTimes;
        public int[] riverRunTimes;
        public int[] islandTimes;
        public int[] happyTownTimes;

        /// <summary>
        /// Array which stores the usernames for the 5 best times for each track
        /// </summary>
        public string[] tumbledownParkNames;
        /// <summary>
        /// Parallel to the Times arrays: the name at index i belongs to the time at the same index.
        /// submitTime swaps names in step with times to keep that pairing.
        /// </summary>
        public string[] hillTopsNames;
        public string[] cityNames;
        public string[] riverRunNames;
        public string[] islandNames;
        public string[] happyTownNames;

        /// <summary>
        /// Array which store the 5 best time for each track
        /// </summary>
        public int[] GBLtumbledownParkTimes;
        /// <summary>
        /// Sized and filled by the constructor like the local tables, with the one-hour filler in
        /// slots 1 to 4. Slot 0 is not given a default record, so it keeps the int default of 0.
        /// </summary>
        public int[] GBLhillTopsTimes;
        public int[] GBLcityTimes;
        public int[] GBLriverRunTimes;
        public int[] GBLislandTimes;
        public int[] GBLhappyTownTimes;

        /// <summary>
        /// Array which stores the usernames for the 5 best times for each track
        /// </summary>
        public string[] GBLtumbledownParkNames;
        public string[] GBLhillTopsNames;
        public string[] GBLcityNames;
        public string[] GBLriverRunNames;
        public string[] GBLislandNames;
        public string[] GBLhappyTownNames;

        /// <summary>
        /// save version number
        /// </summary>
        private int saveVersion = 1;

        /// <summary>
        /// Constructor, set default hot laps, stores in arrays
        /// </summary>
        public HotLaps()
        {
            // initialise arrays
            tumbledownParkTimes = new int[timesToStore];
            // Every table is sized by timesToStore. The swap chain in submitTime is written out by
            // hand for exactly five slots, with indexes down to timesToStore - 5, so changing the
            // constant also means changing that chain.
            hillTopsTimes = new int[timesToStore];
            cityTimes = new int[timesToStore];
            riverRunTimes = new int[timesToStore];
            islandTimes = new int[timesToStore];
            happyTownTimes = new int[timesToStore];

            // New string arrays start with null entries. Only slot 0 of each local name table is
            // set below, so slots 1 to 4 stay null until a submitted time replaces them.
            tumbledownParkNames = new string[timesToStore];
            hillTopsNames = new string[timesToStore];
            cityNames = new string[timesToStore];
            riverRunNames = new string[timesToStore];
            islandNames = new string[timesToStore];
            happyTownNames = new string[timesToStore];

            GBLtumbledownParkTimes = new int[timesToStore];
            GBLhillTopsTimes = new int[timesToStore];
            GBLcityTimes = new int[timesToStore];
            GBLriverRunTimes = new int[timesToStore];
            GBLislandTimes = new int[timesToStore];
            GBLhappyTownTimes = new int[timesToStore];

            GBLtumbledownParkNames = new string[timesToStore];
            GBLhillTopsNames = new string[timesToStore];
            GBLcityNames = new string[timesToStore];
            GBLriverRunNames = new string[timesToStore];
            GBLislandNames = new string[timesToStore];
            GBLhappyTownNames = new string[timesToStore];

            // should never be shown, but set to default to just incase.
            for (int i = 1; i < timesToStore; i++)
            {
                // 3600000 ms is one hour, slower than any of the default records, so the first
                // real laps push these fillers out. The fillers are needed because submitTime
                // admits a time only if it is below slot 4. With the int default of 0 there, no
                // time could ever enter. The loop starts at 1 so slot 0 can take the real default
                // record below.
                tumbledownParkTimes[i] = 3600000;
                hillTopsTimes[i] = 3600000;
                cityTimes[i] = 3600000;
                riverRunTimes[i] = 3600000;
                islandTimes[i] = 3600000;
                happyTownTimes[i] = 3600000;

                // The same one-hour filler for the GBL tables, again leaving slot 0 untouched.
                GBLtumbledownParkTimes[i] = 3600000;
                GBLhillTopsTimes[i] = 3600000;
                GBLcityTimes[i] = 3600000;
                GBLriverRunTimes[i] = 3600000;
                GBLislandTimes[i] = 3600000;
                GBLhappyTownTimes[i] = 3600000;
            }

            // realistic default hotLaps
            tumbledownParkTimes[0] = 84449;
            // Each default record sits in slot 0 and is below the 3600000 filler, so every table
            // starts in ascending order as submitTime requires.
            tumbledownParkNames[0] = "Lord Tumbledown";

            hillTopsTimes[0] = 84949;
            hillTopsNames[0] = "Lady Penny";

            cityTimes[0] = 87049;
            cityNames[0] = "Sweep";

            riverRunTimes[0] = 84816;
            riverRunNames[0] = "The Professor";

            islandTimes[0] = 85882;
            islandNames[0] = "Lady Penny";

            happyTownTimes[0] = 75899;
            happyTownNames[0] = "Lord Tumbledown";
        }

        /// <summary>
        /// Called when a player finishes the time trial.
        /// We check if the time should be added to the top 5 times for that track.
        /// </summary>
        /// <param name="trackNumber"></param>
        /// <param name="submittedTime"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool submitTime(int trackNumber, TimeSpan submittedTime, string name)
        {
            // Scratch holders for one swap of a time and its name. They are reused by every swap
            // step in all six track branches.
            int tempInt;
            string tempString;

            // Track numbers 1 to 6 each select one pair of local arrays, and every branch repeats
            // the same insert-and-bubble steps. A number outside that range matches no branch and
            // falls through to return false.
            if (trackNumber == 1)
            {
                // Admission test against the slowest kept time. It is strict, so a time equal to
                // slot 4 is rejected. The comparison uses the fractional millisecond value before
                // any truncation.
                if (submittedTime.TotalMilliseconds < tumbledownParkTimes[timesToStore - 1])
                {
                    // Overwriting slot 4 drops the old slowest entry and its name. The cast
                    // truncates the fraction, so 84449.7 ms is stored as 84449.
                    tumbledownParkTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    tumbledownParkNames[timesToStore - 1] = name;

                    // now move.
                    if (tumbledownParkTimes[timesToStore - 1] < tumbledownParkTimes[timesToStore - 2])
                    {
                        tempInt = tumbledownParkTimes[timesToStore - 2];
                        tempString = tumbledownParkNames[timesToStore - 2];

                        tumbledownParkTimes[timesToStore - 2] = tumbledownParkTimes[timesToStore - 1];
                        tumbledownParkNames[timesToStore - 2] = tumbledownParkNames[timesToStore - 1];

                        tumbledownParkTimes[timesToStore - 1] = tempInt;
                        tumbledownParkNames[timesToStore - 1] = tempString;

                        // Worked example on the default track 1 table [84449, 3600000, 3600000,
                        // 3600000, 3600000] with a 90000 ms lap. The lap replaces slot 4, then
                        // swaps past slots 3, 2 and 1, and stops at slot 0 because 90000 is not
                        // below 84449. The result is [84449, 90000, 3600000, 3600000, 3600000].
                        if (tumbledownParkTimes[timesToStore - 2] < tumbledownParkTimes[timesToStore - 3])
                        {
                            tempInt = tumbledownParkTimes[timesToStore - 3];
                            tempString = tumbledownParkNames[timesToStore - 3];

                            tumbledownParkTimes[timesToStore - 3] = tumbledownParkTimes[timesToStore - 2];
                            tumbledownParkNames[timesToStore - 3] = tumbledownParkNames[timesToStore - 2];

                            tumbledownParkTimes[timesToStore - 2] = tempInt;
                            tumbledownParkNames[timesToStore - 2] = tempString;
                            // Third swap step. It is reached only if the new time has already
                            // climbed to slot 2.
                            if (tumbledownParkTimes[timesToStore - 3] < tumbledownParkTimes[timesToStore - 4])
                            {
                                tempInt = tumbledownParkTimes[timesToStore - 4];
                                tempString = tumbledownParkNames[timesToStore - 4];

                                tumbledownParkTimes[timesToStore - 4] = tumbledownParkTimes[timesToStore - 3];
                                tumbledownParkNames[timesToStore - 4] = tumbledownParkNames[timesToStore - 3];

                                tumbledownParkTimes[timesToStore - 3] = tempInt;
                                tumbledownParkNames[timesToStore - 3] = tempString;
                                if (tumbledownParkTimes[timesToStore - 4] < tumbledownParkTimes[timesToStore - 5])
                                {
                                    // Reaching this swap means the new time beats slot 0 and
                                    // becomes the track record. timesToStore - 5 is index 0 only
                                    // while the constant is 5.
                                    tempInt = tumbledownParkTimes[timesToStore - 5];
                                    tempString = tumbledownParkNames[timesToStore - 5];

                                    tumbledownParkTimes[timesToStore - 5] = tumbledownParkTimes[timesToStore - 4];
                                    tumbledownParkNames[timesToStore - 5] = tumbledownParkNames[timesToStore - 4];

                                    tumbledownParkTimes[timesToStore - 4] = tempInt;
                                    tumbledownParkNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    // True means the time entered the table, whether it stayed in slot 4 or
                    // climbed higher.
                    return true;
                }
            }

            // Track 2 uses the hillTops arrays with the same steps as track 1.
            if (trackNumber == 2)
            {
                if (submittedTime.TotalMilliseconds < hillTopsTimes[timesToStore - 1])
                {
                    hillTopsTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    hillTopsNames[timesToStore - 1] = name;

                    // now move.
                    if (hillTopsTimes[timesToStore - 1] < hillTopsTimes[timesToStore - 2])
                    {
                        tempInt = hillTopsTimes[timesToStore - 2];
                        tempString = hillTopsNames[timesToStore - 2];

                        hillTopsTimes[timesToStore - 2] = hillTopsTimes[timesToStore - 1];
                        hillTopsNames[timesToStore - 2] = hillTopsNames[timesToStore - 1];

                        hillTopsTimes[timesToStore - 1] = tempInt;
                        hillTopsNames[timesToStore - 1] = tempString;

                        if (hillTopsTimes[timesToStore - 2] < hillTopsTimes[timesToStore - 3])
                        {
                            tempInt = hillTopsTimes[timesToStore - 3];
                            tempString = hillTopsNames[timesToStore - 3];

                            hillTopsTimes[timesToStore - 3] = hillTopsTimes[timesToStore - 2];
                            hillTopsNames[timesToStore - 3] = hillTopsNames[timesToStore - 2];

                            hillTopsTimes[timesToStore - 2] = tempInt;
                            hillTopsNames[timesToStore - 2] = tempString;
                            if (hillTopsTimes[timesToStore - 3] < hillTopsTimes[timesToStore - 4])
                            {
                                tempInt = hillTopsTimes[timesToStore - 4];
                                tempString = hillTopsNames[timesToStore - 4];

                                hillTopsTimes[timesToStore - 4] = hillTopsTimes[timesToStore - 3];
                                hillTopsNames[timesToStore - 4] = hillTopsNames[timesToStore - 3];

                                hillTopsTimes[timesToStore - 3] = tempInt;
                                hillTopsNames[timesToStore - 3] = tempString;
                                if (hillTopsTimes[timesToStore - 4] < hillTopsTimes[timesToStore - 5])
                                {
                                    tempInt = hillTopsTimes[timesToStore - 5];
                                    tempString = hillTopsNames[timesToStore - 5];

                                    hillTopsTimes[timesToStore - 5] = hillTopsTimes[timesToStore - 4];
                                    hillTopsNames[timesToStore - 5] = hillTopsNames[timesToStore - 4];

                                    hillTopsTimes[timesToStore - 4] = tempInt;
                                    hillTopsNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    return true;
                }
            }

            // Track 3 uses the city arrays with the same steps as track 1.
            if (trackNumber == 3)
            {
                if (submittedTime.TotalMilliseconds < cityTimes[timesToStore - 1])
                {
                    cityTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    cityNames[timesToStore - 1] = name;

                    // now move.
                    if (cityTimes[timesToStore - 1] < cityTimes[timesToStore - 2])
                    {
                        tempInt = cityTimes[timesToStore - 2];
                        tempString = cityNames[timesToStore - 2];

                        cityTimes[timesToStore - 2] = cityTimes[timesToStore - 1];
                        cityNames[timesToStore - 2] = cityNames[timesToStore - 1];

                        cityTimes[timesToStore - 1] = tempInt;
                        cityNames[timesToStore - 1] = tempString;

                        if (cityTimes[timesToStore - 2] < cityTimes[timesToStore - 3])
                        {
                            tempInt = cityTimes[timesToStore - 3];
                            tempString = cityNames[timesToStore - 3];

                            cityTimes[timesToStore - 3] = cityTimes[timesToStore - 2];
                            cityNames[timesToStore - 3] = cityNames[timesToStore - 2];

                            cityTimes[timesToStore - 2] = tempInt;
                            cityNames[timesToStore - 2] = tempString;
                            if (cityTimes[timesToStore - 3] < cityTimes[timesToStore - 4])
                            {
                                tempInt = cityTimes[timesToStore - 4];
                                tempString = cityNames[timesToStore - 4];

                                cityTimes[timesToStore - 4] = cityTimes[timesToStore - 3];
                                cityNames[timesToStore - 4] = cityNames[timesToStore - 3];

                                cityTimes[timesToStore - 3] = tempInt;
                                cityNames[timesToStore - 3] = tempString;
                                if (cityTimes[timesToStore - 4] < cityTimes[timesToStore - 5])
                                {
                                    tempInt = cityTimes[timesToStore - 5];
                                    tempString = cityNames[timesToStore - 5];

                                    cityTimes[timesToStore - 5] = cityTimes[timesToStore - 4];
                                    cityNames[timesToStore - 5] = cityNames[timesToStore - 4];

                                    cityTimes[timesToStore - 4] = tempInt;
                                    cityNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    return true;
                }
            }

            // Track 4 uses the riverRun arrays with the same steps as track 1.
            if (trackNumber == 4)
            {
                if (submittedTime.TotalMilliseconds < riverRunTimes[timesToStore - 1])
                {
                    riverRunTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    riverRunNames[timesToStore - 1] = name;

                    // now move.
                    if (riverRunTimes[timesToStore - 1] < riverRunTimes[timesToStore - 2])
                    {
                        tempInt = riverRunTimes[timesToStore - 2];
                        tempString = riverRunNames[timesToStore - 2];

                        riverRunTimes[timesToStore - 2] = riverRunTimes[timesToStore - 1];
                        riverRunNames[timesToStore - 2] = riverRunNames[timesToStore - 1];

                        riverRunTimes[timesToStore - 1] = tempInt;
                        riverRunNames[timesToStore - 1] = tempString;

                        if (riverRunTimes[timesToStore - 2] < riverRunTimes[timesToStore - 3])
                        {
                            tempInt = riverRunTimes[timesToStore - 3];
                            tempString = riverRunNames[timesToStore - 3];

                            riverRunTimes[timesToStore - 3] = riverRunTimes[timesToStore - 2];
                            riverRunNames[timesToStore - 3] = riverRunNames[timesToStore - 2];

                            riverRunTimes[timesToStore - 2] = tempInt;
                            riverRunNames[timesToStore - 2] = tempString;
                            if (riverRunTimes[timesToStore - 3] < riverRunTimes[timesToStore - 4])
                            {
                                tempInt = riverRunTimes[timesToStore - 4];
                                tempString = riverRunNames[timesToStore - 4];

                                riverRunTimes[timesToStore - 4] = riverRunTimes[timesToStore - 3];
                                riverRunNames[timesToStore - 4] = riverRunNames[timesToStore - 3];

                                riverRunTimes[timesToStore - 3] = tempInt;
                                riverRunNames[timesToStore - 3] = tempString;
                                if (riverRunTimes[timesToStore - 4] < riverRunTimes[timesToStore - 5])
                                {
                                    tempInt = riverRunTimes[timesToStore - 5];
                                    tempString = riverRunNames[timesToStore - 5];

                                    riverRunTimes[timesToStore - 5] = riverRunTimes[timesToStore - 4];
                                    riverRunNames[timesToStore - 5] = riverRunNames[timesToStore - 4];

                                    riverRunTimes[timesToStore - 4] = tempInt;
                                    riverRunNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    return true;
                }
            }

            // Track 5 uses the island arrays with the same steps as track 1.
            if (trackNumber == 5)
            {
                if (submittedTime.TotalMilliseconds < islandTimes[timesToStore - 1])
                {
                    islandTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    islandNames[timesToStore - 1] = name;

                    // now move.
                    if (islandTimes[timesToStore - 1] < islandTimes[timesToStore - 2])
                    {
                        tempInt = islandTimes[timesToStore - 2];
                        tempString = islandNames[timesToStore - 2];

                        islandTimes[timesToStore - 2] = islandTimes[timesToStore - 1];
                        islandNames[timesToStore - 2] = islandNames[timesToStore - 1];

                        islandTimes[timesToStore - 1] = tempInt;
                        islandNames[timesToStore - 1] = tempString;

                        if (islandTimes[timesToStore - 2] < islandTimes[timesToStore - 3])
                        {
                            tempInt = islandTimes[timesToStore - 3];
                            tempString = islandNames[timesToStore - 3];

                            islandTimes[timesToStore - 3] = islandTimes[timesToStore - 2];
                            islandNames[timesToStore - 3] = islandNames[timesToStore - 2];

                            islandTimes[timesToStore - 2] = tempInt;
                            islandNames[timesToStore - 2] = tempString;
                            if (islandTimes[timesToStore - 3] < islandTimes[timesToStore - 4])
                            {
                                tempInt = islandTimes[timesToStore - 4];
                                tempString = islandNames[timesToStore - 4];

                                islandTimes[timesToStore - 4] = islandTimes[timesToStore - 3];
                                islandNames[timesToStore - 4] = islandNames[timesToStore - 3];

                                islandTimes[timesToStore - 3] = tempInt;
                                islandNames[timesToStore - 3] = tempString;
                                if (islandTimes[timesToStore - 4] < islandTimes[timesToStore - 5])
                                {
                                    tempInt = islandTimes[timesToStore - 5];
                                    tempString = islandNames[timesToStore - 5];

                                    islandTimes[timesToStore - 5] = islandTimes[timesToStore - 4];
                                    islandNames[timesToStore - 5] = islandNames[timesToStore - 4];

                                    islandTimes[timesToStore - 4] = tempInt;
                                    islandNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    return true;
                }
            }

            // Track 6 uses the happyTown arrays with the same steps as track 1.
            if (trackNumber == 6)
            {
                if (submittedTime.TotalMilliseconds < happyTownTimes[timesToStore - 1])
                {
                    happyTownTimes[timesToStore - 1] = (int)submittedTime.TotalMilliseconds;
                    happyTownNames[timesToStore - 1] = name;

                    // now move.
                    if (happyTownTimes[timesToStore - 1] < happyTownTimes[timesToStore - 2])
                    {
                        tempInt = happyTownTimes[timesToStore - 2];
                        tempString = happyTownNames[timesToStore - 2];

                        happyTownTimes[timesToStore - 2] = happyTownTimes[timesToStore - 1];
                        happyTownNames[timesToStore - 2] = happyTownNames[timesToStore - 1];

                        happyTownTimes[timesToStore - 1] = tempInt;
                        happyTownNames[timesToStore - 1] = tempString;

                        if (happyTownTimes[timesToStore - 2] < happyTownTimes[timesToStore - 3])
                        {
                            tempInt = happyTownTimes[timesToStore - 3];
                            tempString = happyTownNames[timesToStore - 3];

                            happyTownTimes[timesToStore - 3] = happyTownTimes[timesToStore - 2];
                            happyTownNames[timesToStore - 3] = happyTownNames[timesToStore - 2];

                            happyTownTimes[timesToStore - 2] = tempInt;
                            happyTownNames[timesToStore - 2] = tempString;
                            if (happyTownTimes[timesToStore - 3] < happyTownTimes[timesToStore - 4])
                            {
                                tempInt = happyTownTimes[timesToStore - 4];
                                tempString = happyTownNames[timesToStore - 4];

                                happyTownTimes[timesToStore - 4] = happyTownTimes[timesToStore - 3];
                                happyTownNames[timesToStore - 4] = happyTownNames[timesToStore - 3];

                                happyTownTimes[timesToStore - 3] = tempInt;
                                happyTownNames[timesToStore - 3] = tempString;
                                if (happyTownTimes[timesToStore - 4] < happyTownTimes[timesToStore - 5])
                                {
                                    tempInt = happyTownTimes[timesToStore - 5];
                                    tempString = happyTownNames[timesToStore - 5];

                                    happyTownTimes[timesToStore - 5] = happyTownTimes[timesToStore - 4];
                                    happyTownNames[timesToStore - 5] = happyTownNames[timesToStore - 4];

                                    happyTownTimes[timesToStore - 4] = tempInt;
                                    happyTownNames[timesToStore - 4] = tempString;
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            // Reached when the track number is outside 1 to 6, or when the time did not beat slot
            // 4. The table is unchanged in both cases.
            return false;
        }

        /// <summary>
        /// Formats the timings to be displayed in the players hud's when a track is selected.
        /// </summary>
        /// <param name="trackNumber"></param>
        /// <returns></returns>
        public string getRecord(int trackNumber)
        {
            // Label separator put before the formatted time.
            string data = ":   ";
            TimeSpan t;
            int time = 0;

            // Only slot 0, the best time, is read. A track number outside 1 to 6 leaves time at 0,
            // which formats as "00:00.000".
            if (trackNumber == 1)
                time = tumbledownParkTimes[0];
            else if (trackNumber == 2)
                time = hillTopsTimes[0];
            else if (trackNumber == 3)
                time = cityTimes[0];
            else if (trackNumber == 4)
                time = riverRunTimes[0];
            else if (trackNumber == 5)
                time = islandTimes[0];
            else if (trackNumber == 6)
                time = happyTownTimes[0];

            // record
            t = new TimeSpan(0, 0, 0, 0, time);
            // TimeSpan.ToString gives "hh:mm:ss" plus seven fraction digits when the milliseconds
            // are non-zero. Appending ".000" gives whole-second values a fraction too.
            // Substring(3, 9) then drops the hours and keeps "mm:ss.fff". For example, 84449 ms
            // becomes "00:01:24.4490000.000" and then "01:24.449", while 84000 ms becomes
            // "00:01:24.000" and then "01:24.000". Because the hours are cut off, the 3600000
            // filler shows as "00:00.000".
            return data + (t.ToString() + ".000").Substring(3, 9);
        }

        /// <summary>
        /// Formats the timings to be displayed on the scoreboard on the selection menu.
        /// </summary>
        /// <param name="trackNumber"></param>
        /// <returns></returns>
        public string getScoreBoardTimes(int trackNumber)
        {
            // Builds one line per slot, fastest first, so row i here lines up with row i of
            // getScoreBoardNames.
            string data = "";
            TimeSpan t;

            // Loops over all five slots, including any one-hour fillers still present. A track
            // number outside 1 to 6 matches no branch, so the result is an empty string.
            for (int i = 0; i < timesToStore; i++)
            {
                if (trackNumber == 1)
                {
                    t = new TimeSpan(0, 0, 0, 0, tumbledownParkTimes[i]);
                    // Same "mm:ss.fff" trimming as getRecord, with a two-space separator and a
                    // newline ending each row.
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }

                if (trackNumber == 2)
                {
                    t = new TimeSpan(0, 0, 0, 0, hillTopsTimes[i]);
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }

                if (trackNumber == 3)
                {
                    t = new TimeSpan(0, 0, 0, 0, cityTimes[i]);
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }

                if (trackNumber == 4)
                {
                    t = new TimeSpan(0, 0, 0, 0, riverRunTimes[i]);
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }

                if (trackNumber == 5)
                {
                    t = new TimeSpan(0, 0, 0, 0, islandTimes[i]);
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }

                if (trackNumber == 6)
                {
                    t = new TimeSpan(0, 0, 0, 0, happyTownTimes[i]);
                    data = data + ":  " + (t.ToString() + ".000").Substring(3, 9) + "\n";
                }
            }
            // Five newline-ended rows for a valid track number.
            return data;
        }

        /// <summary>
        /// Formats the names to be displayed on the scoreboard on the selection menu.
        /// </summary>
        /// <param name="trackNumber"></param>
        /// <returns></returns>
        public string getScoreBoardNames(int trackNumber)
        {
            // Builds one "- name" row per slot in the same order as getScoreBoardTimes, so the two
            // strings can be drawn side by side.
            string data = "";
            for (int i = 0; i < timesToStore; i++)
            {
                if (trackNumber == 1)
                {
                    // String concatenation treats a null name as empty, so an unfilled slot
                    // produces a row of just "- ".
                    data = data + "- " + tumbledownParkNames[i] + "\n";
                }

                if (trackNumber == 2)
                {
                    data = data + "- " + hillTopsNames[i] + "\n";
                }

                if (trackNumber == 3)
                {
                    data = data + "- " + cityNames[i] + "\n";
                }

                if (trackNumber == 4)
                {
                    data = data + "- " + riverRunNames[i] + "\n";
                }

                if (trackNumber == 5)
                {
                    data = data + "- " + islandNames[i] + "\n";
                }

                if (trackNumber == 6)
                {
                    data = data + "- " + happyTownNames[i] + "\n";
                }
            }
            // Five newline-ended rows for a track number from 1 to 6, or an empty string for any
            // other number.
            return data;
        }
    }
}
