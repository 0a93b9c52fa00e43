/*
 * Keeps a shared set of pending power-ups, one config per type, behind a single static instance.
 * The dictionary is created on the first add, so GetAllPowerUp returns null until then; the hole
 * controller reads the set at start and then clears it.
 */
using System.Collections.Generic;
using UnityEngine;


public class PowerUpConfig
{
    public PowerUpType powerUpType;
}

public class PlayerPowerUpController
{
    private class Nested
    {
        /// <summary>
        /// Created once by the nested class's static initializer.
        /// </summary>
        internal static readonly PlayerPowerUpController instance = new PlayerPowerUpController();
    }

    public static PlayerPowerUpController Instance
    {
        get
        {
            return Nested.instance;
        }
    }

    private Dictionary<PowerUpType, PowerUpConfig> powerUpItems;

    public void AddPowerUp(PowerUpType type)
    {
        if (powerUpItems == null)
        {
            powerUpItems = new Dictionary<PowerUpType, PowerUpConfig>();
        }
        // Adding a type twice keeps the first config.
        if (powerUpItems.ContainsKey(type))
        {
            return;
        }
        powerUpItems.Add(type, new PowerUpConfig { powerUpType = type });
    }

    public Dictionary<PowerUpType, PowerUpConfig> GetAllPowerUp()
    {
        return powerUpItems;
    }

    public void ClearAllPowerUp()
    {
        if (powerUpItems == null)
        {
            return;
        }
        powerUpItems.Clear();
    }

    public void RemovePowerUp(PowerUpType type)
    {
        if (powerUpItems == null || !powerUpItems.ContainsKey(type))
        {
            return;
        }
        powerUpItems.Remove(type);
    }
}
