/*
 * A serializable seed made of a name, the plant options it can grow into, and a germination
 * countdown in days.
 */
using System;
using System.Collections.Generic;

namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    public class Seed
    {
        public String Name;
        public List<SeedOption> SeedOptions;
        public Int32 RequiredGerminationTimeInDays;

        /// <summary>
        /// Copies the option entries into a new list, so adding or removing options on the copy
        /// leaves the source seed's list unchanged.
        /// </summary>
        public Seed(Seed seed)
        {
            this.Name = seed.Name;
            this.RequiredGerminationTimeInDays = seed.RequiredGerminationTimeInDays;
            this.SeedOptions = new List<SeedOption>();

            foreach (var plantSeed in seed.SeedOptions)
            {
                this.SeedOptions.Add(plantSeed);
            }
        }

        public static Seed CreateSeed(Seed seed)
        {
            return new Seed(seed);
        }

        /// <summary>
        /// Counts down by one per call with no lower limit, so the value can go below zero.
        /// </summary>
        public void ReduceGerminationTime()
        {
            RequiredGerminationTimeInDays--;
        }
    }
}
