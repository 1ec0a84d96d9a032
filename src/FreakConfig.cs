/*
 * Binds seven PeekingFreak settings in the BepInEx config file, each with a section, key, default
 * value and an allowed range. Every field is readonly and is set once in the constructor. The AI
 * reads the entries through their Value property each time it needs them. A setting changed while
 * the game runs therefore applies the next time the AI reads it.
 */
using BepInEx.Configuration;

namespace PeekingFreak
{
    /// <summary>
    /// The creature's settings, bound from the BepInEx config file.
    /// </summary>
    public sealed class FreakConfig
    {
        public readonly ConfigEntry<int> SpawnRarity;
        public readonly ConfigEntry<int> MaxCount;
        public readonly ConfigEntry<float> WalkSpeed;
        /// <summary>Chase speed as a percentage of the targeted player's walking speed.</summary>
        public readonly ConfigEntry<float> ChasePercent;
        public readonly ConfigEntry<int> TongueDamage;
        public readonly ConfigEntry<float> AttackCooldown;
        public readonly ConfigEntry<float> SoundVolume;

        /// <summary>
        /// Each Bind call creates or loads the entry under its section and key and attaches an
        /// AcceptableValueRange, which BepInEx uses to keep the value within the range.
        /// </summary>
        public FreakConfig(ConfigFile file)
        {
            SpawnRarity = file.Bind("Spawning", "Indoor spawn rarity", 30,
                new ConfigDescription("Spawn weight inside facilities on every moon. Higher is more common; 0 disables spawning. Host's value is used. Needs a game restart.", new AcceptableValueRange<int>(0, 500)));
            MaxCount = file.Bind("Spawning", "Maximum number of PeekingFreaks", 2,
                new ConfigDescription("How many can be alive in one round. Host's value is used. Needs a game restart.", new AcceptableValueRange<int>(0, 20)));
            // The AI takes the lower of this value and the chase speed, so a high walking speed is
            // capped while wandering.
            WalkSpeed = file.Bind("Movement", "Walking speed", 2.6f,
                new ConfigDescription("Speed while wandering, metres per second. Never exceeds the chase speed. Host's value is used.", new AcceptableValueRange<float>(0.5f, 10f)));
            // Worked example: at the default 80 and the AI's assumed walk speed of 4.6, the chase
            // speed is 4.6 × 80 / 100 = 3.68 m/s.
            ChasePercent = file.Bind("Movement", "Chase speed percent of player walking speed", 80f,
                new ConfigDescription("Speed while chasing, as a percentage of the targeted player's unencumbered walking speed. 80 means 20% slower than a walking player. Host's value is used.", new AcceptableValueRange<float>(10f, 300f)));
            TongueDamage = file.Bind("Attack", "Tongue attack damage", 25,
                new ConfigDescription("Health removed by one tongue hit (a player has 100). Host's value is used.", new AcceptableValueRange<int>(0, 100)));
            AttackCooldown = file.Bind("Attack", "Attack cooldown", 1.2f,
                new ConfigDescription("Seconds between tongue lashes. Host's value is used.", new AcceptableValueRange<float>(0.5f, 10f)));
            SoundVolume = file.Bind("Audio", "Sound volume", 0.8f,
                new ConfigDescription("Volume of all PeekingFreak sounds on this computer, 0 to 1.", new AcceptableValueRange<float>(0f, 1f)));
        }
    }
}
