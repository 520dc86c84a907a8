/*
 * Switches a code patch in the target process on or off at three sites found from per-version
 * addresses: a limit site and a home and an away brake site. ReadSites reads the bytes after each
 * site's known pattern and lets GoalLimitBytes decode them. It returns null unless all three
 * decode. IsEnabled is true only when all three report Patched. SetEnabled writes patched or
 * original bytes to every site whose state differs.
 */
#region

using System;
using AnstossTrainer.Shared;

#endregion

namespace ObmeLia.Controller {
  internal sealed class GoalLimitPatch {
    private readonly ProcessMemory memory;

    internal GoalLimitPatch(ProcessMemory memory) {
      this.memory = memory;
    }

    private FixedAddresses.GoalLimitCode Code {
      // Looked up through FixedAddresses.For on every access; null when this version has no entry.
      get { return FixedAddresses.For(this.memory) == null ? null : FixedAddresses.For(this.memory).GoalLimit; }
    }

    /// <summary>Ob die Torgrenzen dieser Version gefunden sind.</summary>
    internal bool IsSupported {
      get { return this.Code != null; }
    }

    internal bool IsEnabled {
      get {
        Located[] sites = this.ReadSites();
        return sites != null && Array.TrueForAll(sites, delegate(Located site) { return site.Site.Patched; });
      }
    }

    internal bool SetEnabled(bool enabled) {
      Located[] sites = this.ReadSites();
      // When the sites cannot be read, switching off counts as success and switching on as
      // failure.
      if (sites == null) return !enabled;
      foreach (Located site in Array.FindAll(sites, delegate(Located s) { return s.Site.Patched != enabled; })) {
        // Stops at the first failed write and returns false; sites written before it stay changed.
        if (!this.memory.WriteCode(site.Address, enabled ? site.Site.PatchedBytes : site.Site.OriginalBytes)) return false;
      }
      Logger.Debug("GoalLimitPatch: " + (enabled ? "on" : "off") + ".");
      return true;
    }

    private sealed class Located {
      public uint Address;
      public GoalLimitBytes.Site Site;
    }

    private Located[] ReadSites() {
      FixedAddresses.GoalLimitCode code = this.Code;
      if (code == null) return null;
      // Each site is read just past its search pattern, so the pattern length is added to the site
      // address.
      uint limitShift = (uint)Settings.GoalLimitPattern.Length;
      uint homeShift = (uint)Settings.GoalHomeBrakePattern.Length;
      uint awayShift = (uint)Settings.GoalAwayBrakePattern.Length;
      Located[] located = new Located[3];
      located[0] = this.Locate(this.memory.ModuleBase + code.LimitSite + limitShift, 8, delegate(byte[] bytes) { return GoalLimitBytes.Limit(bytes); });
      located[1] = this.Locate(this.memory.ModuleBase + code.HomeBrakeSite + homeShift, 1, delegate(byte[] bytes) { return GoalLimitBytes.Jump(bytes[0]); });
      located[2] = this.Locate(this.memory.ModuleBase + code.AwayBrakeSite + awayShift, 1, delegate(byte[] bytes) { return GoalLimitBytes.Jump(bytes[0]); });
      if (Array.Exists(located, delegate(Located s) { return s == null; })) {
        Logger.Warn("GoalLimitPatch: Code der Torgrenzen nicht wie erwartet - nichts geändert.");
        return null;
      }
      return located;
    }

    private Located Locate(uint address, int length, Func<byte[], GoalLimitBytes.Site> read) {
      byte[] bytes = this.memory.ReadBytesAtAddress(address, length);
      GoalLimitBytes.Site site = bytes == null ? null : read(bytes);
      // The final address adds the decoded site's own offset to the read address.
      return site == null ? null : new Located { Address = address + (uint)site.Offset, Site = site };
    }
  }
}
