/*
 * Looks up holidays in one static list shared by all callers. Fixed holidays carry year 0 and
 * match any year. The Easter-based ones depend on the year and are added per year by AddSvatky, so
 * a lookup finds them only after AddSvatky has run for that year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LansaNor.Tools;

namespace SymeRex.Kalendar
{
    public class Svatky
    {
        private static List<Svatek> CeskeSvatky = new List<Svatek>()
        {
            new Svatek(1, 1, "Nový rok, Den obnovy samostatného českého státu"),
            new Svatek(1, 5, "Svátek práce"),
            new Svatek(8, 5, "Den osvobození"),
            new Svatek(6, 7, "Den upálení Mistra Jana Husa"),
            new Svatek(28, 10, "Den vzniku samostatného československého státu"),
            new Svatek(24, 12, "Štědrý den"),
            new Svatek(25, 12, "1. svátek vánoční"),
            new Svatek(26, 12, "2. svátek vánoční"),
            new Svatek(5, 7, "Den slovanských věrozvěstů Cyrila a Metoděje"),
            new Svatek(28, 9, "Den české státnosti"),
            new Svatek(17, 11, "Den boje za svobodu a demokracii"),
        };

        public static Svatek NajdiSvatek(DateTime datum)
        {
            // Returns the first entry with the date's day and month and a year that is either 0 or
            // equal to the date's year; returns null when none matches.
            return CeskeSvatky.FirstOrDefault(s => s.Den == datum.Day && s.Mesic == datum.Month && (s.Rok == datum.Year || s.Rok == 0));
        }
        private static Svatek NajdiSvatek(string hledanyNazev, int hledanyRok)
        {
            // Needs an exact year match, so the fixed entries with year 0 are found only when
            // hledanyRok is 0; the name is compared ignoring case.
            return CeskeSvatky.FirstOrDefault(s => s.Rok == hledanyRok && string.Equals(s.Nazev, hledanyNazev, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each holiday is added only if no entry with that name and exactly year nrok exists yet,
        /// so repeated calls for the same year add nothing. The dates come from PVToolsDateTime.
        /// </summary>
        public static void AddSvatky(int nrok)
        {
            Svatek hledany;
            hledany = NajdiSvatek("Velikonoční pátek", nrok);
            if (hledany == null || string.IsNullOrEmpty(hledany.Nazev))
            {
                CeskeSvatky.Add(new Svatek(PVToolsDateTime.GetEasterFriday(nrok), "Velikonoční pátek"));
            }
            hledany = NajdiSvatek("Velikonoční pondělí", nrok);
            if (hledany == null || string.IsNullOrEmpty(hledany.Nazev))
            {
                CeskeSvatky.Add(new Svatek(PVToolsDateTime.GetEasterMonday(nrok), "Velikonoční pondělí"));
            }
        }
    }
}
