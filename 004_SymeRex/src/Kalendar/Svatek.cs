/*
 * A named holiday on a given day and month. Rok is set only by the DateTime constructor and
 * otherwise stays 0. ToString gives day.month and the name, e.g. "8.5: Den osvobození".
 */
using System;

namespace SymeRex.Kalendar
{
  public class Svatek
  {
    public int Den { get; set; }

    public int Mesic { get; set; }

    public int Rok { get; set; }

    public string Nazev { get; set; }

    public Svatek(int den, int mesic, string nazev)
    {
      this.Den = den;
      this.Mesic = mesic;
      this.Nazev = nazev;
    }

    public Svatek(DateTime datum, string nazev)
    {
      this.Den = datum.Day;
      this.Mesic = datum.Month;
      this.Rok = datum.Year;
      this.Nazev = nazev;
    }

    public override string ToString()
    {
      return (this.Den.ToString() + "." + this.Mesic.ToString() + ": " + this.Nazev);
    }
  }
}
