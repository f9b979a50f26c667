using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
  /// <summary>
  /// Static helpers that play music and sound effects; volumes set here are scaled by the master
  /// volumes.
  /// </summary>
  internal sealed class Audio
  {
    #region fields
    public static float masterMediaPlayerVolume = 0.5f;
    public static float masterSoundEffectVolume = 0.5f;
    #endregion

    #region Public Member Functions

    // static constructor
    static Audio()
    {
      // The master volumes are applied once, before the first use.
      resetVolumes();
    }

    // playSong: plays a song through the media player
    // song: the song to play
    // repeat: whether the song loops
    public static void playSong(Song song, bool repeat)
    {
      MediaPlayer.IsRepeating = repeat;
      MediaPlayer.Play(song);
    }

    // playSoundEffect: plays a sound effect at full volume
    // soundEffect: the sound effect to play
    public static void playSoundEffect(SoundEffect soundEffect)
    {
      // This overload passes volume straight through, skipping clamping; the three-argument form
      // still clamps it.
      playSoundEffect(soundEffect, 1, 0);
    }

    // playSoundEffect: plays a sound effect at the given volume
    // soundEffect: the sound effect to play
    // volume: the volume to play it at
    public static void playSoundEffect(SoundEffect soundEffect, float volume)
    {
      playSoundEffect(soundEffect, MathHelper.Clamp(volume, 0, 1), 0);
    }

    // playSoundEffect: plays a sound effect at the given volume and pitch
    // soundEffect: the sound effect to play
    // volume: the volume to play it at
    // pitch: the pitch to play it at
    public static void playSoundEffect(SoundEffect soundEffect, float volume, float pitch)
    {
      // Silent effects are skipped, and volume and pitch are clamped to the ranges
      // SoundEffect.Play accepts.
      if (volume > 0)
        soundEffect.Play(MathHelper.Clamp(volume, 0, 1), MathHelper.Clamp(pitch, -1, 1), 0);
    }

    // getSoundEffectInstance: creates an instance of a sound effect
    // soundEffect: the sound effect to create the instance from
    // isLooped: whether the instance loops
    public static SoundEffectInstance getSoundEffectInstance(SoundEffect soundEffect, bool isLooped)
    {
      SoundEffectInstance instance = soundEffect.CreateInstance();
      // IsLooped can only be set before the instance first plays, so it is set here at creation.
      instance.IsLooped = isLooped;
      return instance;
    }

    // playSoundEffectInstance: plays a sound effect instance
    // soundEffectInstance: the instance to play
    public static void playSoundEffectInstance(SoundEffectInstance soundEffectInstance)
    {
      soundEffectInstance.Play();
    }

    // playSoundEffectInstance: plays a sound effect instance at the given volume
    // soundEffectInstance: the instance to play
    // volume: the volume to play it at
    public static void playSoundEffectInstance(SoundEffectInstance soundEffectInstance, float volume)
    {
      soundEffectInstance.Volume = MathHelper.Clamp(volume, 0, 1);
      soundEffectInstance.Play();
    }

    // setMediaPlayerVolume: sets the media player volume relative to the master volume
    // volume: the relative volume
    public static void setMediaPlayerVolume(float volume)
    {
      // Relative volume times master; e.g. 1.5 × 0.5 gives 0.75, and the result is clamped to
      // 0..1.
      MediaPlayer.Volume = MathHelper.Clamp(volume * masterMediaPlayerVolume, 0, 1);
    }

    // setSoundEffectVolume: sets the sound effect volume relative to the master volume
    // volume: the relative volume
    public static void setSoundEffectVolume(float volume)
    {
      // This sets the global SoundEffect.MasterVolume, so it scales every sound effect,
      // already-playing instances included.
      SoundEffect.MasterVolume = MathHelper.Clamp(volume * masterSoundEffectVolume, 0, 1);
    }

    // resetMediaPlayerVolume: sets the media player volume back to the master volume
    public static void resetMediaPlayerVolume()
    {
      MediaPlayer.Volume = masterMediaPlayerVolume;
    }

    // resetSoundEffectVolume: sets the sound effect volume back to the master volume
    public static void resetSoundEffectVolume()
    {
      SoundEffect.MasterVolume = masterSoundEffectVolume;
    }

    // resetVolumes: sets all volumes back to the master volumes
    public static void resetVolumes()
    {
      resetMediaPlayerVolume();
      resetSoundEffectVolume();
    }
    #endregion
  }
}
