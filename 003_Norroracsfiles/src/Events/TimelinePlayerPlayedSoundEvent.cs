/*
 * Message object pairing the TimelinePlayer that played a sound with the SoundManager.SoundType of
 * that sound.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerPlayedSoundEvent
    {
        public TimelinePlayer timelinePlayer;
        public Audio.SoundManager.SoundType soundType;

        public TimelinePlayerPlayedSoundEvent(TimelinePlayer timelinePlayer, Audio.SoundManager.SoundType soundType)
        {
            this.timelinePlayer = timelinePlayer;
            this.soundType = soundType;
        }
    }
}
