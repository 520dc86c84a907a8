/*
 * Reads and writes interest rates, corporation tax, law firm fees, department costs and investment
 * growth indices at fixed addresses in the target process. The five interest rates are 16-bit
 * hundredths and the tax one byte. Fees and department costs are 16-bit unit counts scaled by
 * 1,000, 10,000 or 100,000. Interest, tax and index values use Runtime addresses, while the fee
 * and cost tables use Static ones. Readers return null, or 0 for an index, when addresses are
 * missing or a read fails.
 */
#region

using System;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;

#endregion

namespace ObmeLia.Controller {
  /// <summary>
  /// Liest und schreibt die Zinssaetze, die Koerperschaftssteuer, die Kosten der Anwaelte und
  /// Abteilungen sowie die Wachstumsindizes der Anlagen.
  /// </summary>
  internal static class GameRates {
    /// <summary>
    /// The position of each offset must match the order used in Read and Write: deposit, overdraft,
    /// over limit, loan, call money.
    /// </summary>
    private static readonly uint[] RateOffsets = new uint[] {
      Settings.InterestDepositOffset, Settings.InterestOverdraftOffset, Settings.InterestOverLimitOffset,
      Settings.InterestLoanOffset, Settings.InterestCallMoneyOffset
    };

    internal static InterestRates Read(ProcessMemory memory, FixedAddresses fixedAddresses) {
      if (fixedAddresses == null) return null;
      decimal[] rates = new decimal[RateOffsets.Length];
      for (int index = 0; index < RateOffsets.Length; index++) {
        byte[] bytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, RateOffsets[index]), 2);
        if (bytes == null) return null;
        // Stored as hundredths, so a raw 350 reads as 3.50.
        rates[index] = BitConverter.ToInt16(bytes, 0) / 100m;
      }
      byte[] taxBytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.CorporationTaxOffset), 1);
      if (taxBytes == null) return null;
      return new InterestRates {
        Deposit = rates[0], Overdraft = rates[1], OverLimit = rates[2], Loan = rates[3], CallMoney = rates[4],
        CorporationTax = taxBytes[0]
      };
    }

    internal static void Write(ProcessMemory memory, FixedAddresses fixedAddresses, InterestRates rates) {
      if (fixedAddresses == null || rates == null) return;
      decimal[] values = { rates.Deposit, rates.Overdraft, rates.OverLimit, rates.Loan, rates.CallMoney };
      for (int index = 0; index < RateOffsets.Length; index++) {
        // Multiplied by 100, rounded and limited to the short range: 3.5 becomes 350, and 400
        // would give 40000, stored as 32767. Math.Round on decimal rounds midpoints to even, so
        // 0.125 becomes 12.
        short clamped = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(values[index] * 100)));
        memory.WriteBytesAtAddress(fixedAddresses.Runtime(memory, RateOffsets[index]), BitConverter.GetBytes(clamped));
      }
      // The tax is rounded and limited to 0..99 before it is stored as one byte.
      memory.WriteBytesAtAddress(fixedAddresses.Runtime(memory, Settings.CorporationTaxOffset),
        new[] { (byte)Math.Max(0m, Math.Min(99m, Math.Round(rates.CorporationTax))) });
    }

    // 1.000 DM je Kostenwert, 10.000 bei den Abteilungen, 100.000 beim Computer.
    internal static readonly string[] LawFirmNames = {
      "Norbert Nöler - Rechtsverdr...äh Anwalt", "Dr. Ines Pfeifenrauch - Legal, illegal, ...",
      "Lothar Liebling, Berlin", "Dr. Rentz - Für alle Fälle.", "Reinhard Rundball - Fußballspezialist"
    };

    internal static GameCosts ReadCosts(ProcessMemory memory, FixedAddresses fixedAddresses) {
      if (fixedAddresses == null) return null;
      // The fee table holds 4 bytes per firm: the red card fee then the other fee, each a short
      // counted in thousands. Of the 12 department bytes only the shorts at offsets 2, 4 and 10
      // are used.
      byte[] fees = memory.ReadBytesAtAddress(fixedAddresses.Static(memory, Settings.LawFirmFeeTableOffset), LawFirmNames.Length * 4);
      byte[] costs = memory.ReadBytesAtAddress(fixedAddresses.Static(memory, Settings.DepartmentCostTableOffset), 12);
      if (fees == null || costs == null) return null;
      GameCosts result = new GameCosts {
        SmallStatistics = BitConverter.ToInt16(costs, 2) * 10000,
        LargeStatistics = BitConverter.ToInt16(costs, 4) * 10000,
        Computer = BitConverter.ToInt16(costs, 10) * 100000
      };
      for (int firm = 0; firm < LawFirmNames.Length; firm++) {
        result.LawFirms.Add(new LawFirmFee {
          Name = LawFirmNames[firm], RedCard = BitConverter.ToInt16(fees, firm * 4) * 1000,
          Other = BitConverter.ToInt16(fees, firm * 4 + 2) * 1000
        });
      }
      // Indices follow the order of ClubInvestment.KindNames and are read one at a time.
      for (int kind = 0; kind < ClubInvestment.KindNames.Length; kind++) {
        result.Indices.Add(new Model.InvestmentIndex { Name = ClubInvestment.KindNames[kind], Value = InvestmentIndex(memory, fixedAddresses, kind) });
      }
      return result;
    }

    private static byte[] Units(int amount, int unit) {
      // The amount is converted by GameCosts.InUnits, divided by the unit and stored as a 16-bit
      // count; the same offsets as ReadCosts are written.
      return BitConverter.GetBytes((short)(GameCosts.InUnits(amount, unit) / unit));
    }

    internal static void WriteCosts(ProcessMemory memory, FixedAddresses fixedAddresses, GameCosts costs) {
      if (fixedAddresses == null || costs == null) return;
      uint feeTable = fixedAddresses.Static(memory, Settings.LawFirmFeeTableOffset);
      // Writes only as many firms as both the given list and the name table hold.
      for (int firm = 0; firm < costs.LawFirms.Count && firm < LawFirmNames.Length; firm++) {
        memory.WriteBytesAtAddress(feeTable + (uint)(firm * 4), Units(costs.LawFirms[firm].RedCard, 1000));
        memory.WriteBytesAtAddress(feeTable + (uint)(firm * 4) + 2, Units(costs.LawFirms[firm].Other, 1000));
      }
      uint costTable = fixedAddresses.Static(memory, Settings.DepartmentCostTableOffset);
      memory.WriteBytesAtAddress(costTable + 2, Units(costs.SmallStatistics, 10000));
      memory.WriteBytesAtAddress(costTable + 4, Units(costs.LargeStatistics, 10000));
      memory.WriteBytesAtAddress(costTable + 10, Units(costs.Computer, 100000));
      uint indexTable = fixedAddresses.Runtime(memory, Settings.InvestmentIndexOffset);
      // Each index is written as 4 bytes at kind*4, so its position in the list decides its slot.
      for (int kind = 0; kind < costs.Indices.Count; kind++) {
        memory.WriteBytesAtAddress(indexTable + (uint)(kind * 4), BitConverter.GetBytes(costs.Indices[kind].Value));
      }
    }

    /// <summary>Wachstumsindex einer Anlage (Art 0 bis 4).</summary>
    internal static int InvestmentIndex(ProcessMemory memory, FixedAddresses fixedAddresses, int kind) {
      // Kinds outside 0..4 and failed reads return 0, the same as a stored 0.
      if (fixedAddresses == null || kind < 0 || kind > 4) return 0;
      byte[] bytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.InvestmentIndexOffset) + (uint)(kind * 4), 4);
      return bytes == null ? 0 : BitConverter.ToInt32(bytes, 0);
    }
  }
}
