/*
 * Reads game state from a CSGSI listener on port 3051 and feeds it through the
 * SimpleGameManagerBase pipeline. The listener's NewGameState event only stamps lastDataTime,
 * which IsGameRunning uses as a five-second liveness window. Each sample, GetNewRawData copies the
 * listener's current nodes into a fresh GameStateEx. PreParseData fills in the bomb countdown, and
 * GD_FeedbackData compares the new and old samples to detect a shot; the orientation and
 * acceleration channels are marked unavailable.
 */
using CSGSI;
using CSGSI.Nodes;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using static SimHub.Logging;
using System;
using System.Net.Sockets;

namespace GSIReader.CSGO
{
  /// <summary>
  /// Snapshot of one game state; BombRemainingTime is the only value computed here rather than
  /// copied from the listener, and it stays -1 while no planted bomb is being timed.
  /// </summary>
  public class GameStateEx
  {
    public AllPlayersNode AllPlayers { get; internal set; }
    public WeaponNode CurrentWeapon { get; internal set; }
    public AuthNode Auth { get; internal set; }
    public MapNode Map { get; internal set; }
    /// <summary>
    /// Kept as an internal field rather than a property, so the object initialisers below can set
    /// it but it is not public.
    /// </summary>
    internal PhaseCountdownsNode PhaseCountdowns;
    public PlayerNode Player { get; internal set; }
    public ProviderNode Provider { get; internal set; }
    public RoundNode Round { get; internal set; }
    public double BombRemainingTime { get; internal set; }
  }

  [GamePakInstallManager(@"_Addons\GamePlugins\CSGO\install.pak")]
  public class CSGOManager : SimpleGameManagerBase<GameStateEx, GameStateListener>
  {
    [NotAvailable]
    protected override double GD_OrientationPitch() => 0;

    [NotAvailable]
    protected override double GD_OrientationRoll() => 0;

    [NotAvailable]
    protected override double GD_OrientationYaw() => 0;

    [NotAvailable]
    protected override double? GD_AccelerationSway() => null;

    [NotAvailable]
    protected override double? GD_AccelerationHeave() => null;

    [NotAvailable]
    protected override double? GD_AccelerationSurge() => null;

    public CSGOManager()
    {
      datareader = new GameStateListener(3051);
      // Subscribing before Start means the first state received already refreshes lastDataTime.
      datareader.NewGameState += Datareader_NewGameState;
      datareader.Start();
    }

    protected override bool IsGameInMenus()
    {
      return false;
    }

    private void Datareader_NewGameState(GameState gamestate)
    {
      lastDataTime = DateTime.Now;
    }

    protected override FeedbackData GD_FeedbackData()
    {
      var data = new FeedbackData();
      // True only when the weapon name is unchanged and the clip count dropped, e.g. the same
      // weapon going from 30 to 29 rounds; a weapon switch or a reload gives false, and a null
      // node on either side makes the lifted comparison false.
      data.AmmoShot = this.NewData.Raw.CurrentWeapon?.Name == this.OldData?.Raw?.CurrentWeapon?.Name && this.NewData.Raw.CurrentWeapon?.AmmoClip < this.OldData?.Raw?.CurrentWeapon?.AmmoClip;
      return data;
    }

    protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
    {
      return new FeedbackCapabilities()
      {
        AmmoShot = true,
        Brake = false,
        Throttle = false
      };
    }
    private DateTime lastDataTime;
    private DateTime lastBombStart;

    protected override string GD_Gear()
    {
      // The gear slot shows the player's kills this round, or N when Player or State is missing.
      return this.NewData.Raw.Player?.State?.RoundKills.ToString() ?? "N";
    }

    /// <summary>
    /// Example: a state received 3 seconds ago counts as running, one received 6 seconds ago does
    /// not.
    /// </summary>
    protected override bool IsGameRunning() => (DateTime.Now - lastDataTime).TotalSeconds < 5;
    protected override bool IsGamePaused() => false;

    public override bool IsGameInRace() => true;

    public override void Exit() => datareader.Stop();

    public override GameStateEx GetDataSample()
    {
      var Round = new GameStateEx
      {
        Round = new RoundNode(""),
        Provider = new ProviderNode(""),
        Player = new PlayerNode(""),
        Map = new MapNode(""),
        Auth = new AuthNode(""),
        AllPlayers = new AllPlayersNode(""),
        PhaseCountdowns = new PhaseCountdownsNode(""),
        CurrentWeapon = new WeaponNode(""),
        BombRemainingTime = -1
      };
      // Ten empty weapon entries give the sample populated weapon slots.
      for (int i = 0; i < 10; i++)
      {
        Round.Player.Weapons._weapons.Add(new WeaponNode(""));
      }
      return Round;
    }


    protected override GameStateEx GetNewRawData()
    {
      // BombRemainingTime is reset to -1 on every new sample, and only PreParseData overwrites it.
      return new GameStateEx
      {
        AllPlayers = datareader.CurrentGameState.AllPlayers,
        Auth = datareader.CurrentGameState.Auth,
        Map = datareader.CurrentGameState.Map,
        PhaseCountdowns = datareader.CurrentGameState.PhaseCountdowns,
        Player = datareader.CurrentGameState.Player,
        Provider = datareader.CurrentGameState.Provider,
        Round = datareader.CurrentGameState.Round,
        CurrentWeapon = datareader.CurrentGameState.Player?.Weapons?.ActiveWeapon,
        BombRemainingTime = -1
      };
    }

    protected override void PreParseData()
    {
      if (this.NewData.Raw.Round != null)
      {
        if (this.NewData.Raw.Round.Bomb == BombState.Planted)
        {
          // The plant time is stamped only on the transition into Planted, or when there is no
          // previous sample, so the countdown keeps running across later samples.
          if (this.OldData?.Raw?.Round?.Bomb != BombState.Planted)
          {
            lastBombStart = DateTime.Now;
          }

          // Example: 12 seconds after the plant gives 40 - 12 = 28; nothing clamps the value, so
          // it goes negative after 40 seconds.
          this.NewData.Raw.BombRemainingTime = 40 - (DateTime.Now - lastBombStart).TotalSeconds;
        }
      }
    }
  }
}
