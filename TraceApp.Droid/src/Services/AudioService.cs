/*
 * Plays a repeating beep from one of two raw sounds: a value of 0 selects the low beep, any other
 * value the low-high one. After each playback the Completion handler waits Freq milliseconds and
 * restarts the sound, so the value is also the pause between beeps. Freq holds the value now
 * playing, with -1 meaning stopped; PlayBeep with an unchanged value leaves playback alone, and
 * Stop releases the player and resets Freq.
 */
using Android.App;
using Android.Media;
using System.Threading.Tasks;
using TraceApp.Services.Interfaces;

namespace TraceApp.Droid.Services
{

    public class AudioService : IAudioService
    {
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Current beep value and pause in milliseconds between repeats; -1 means nothing is
        /// playing.
        /// </summary>
        private int Freq;

        public AudioService()
        {
            Freq = -1;
        }

        /// <summary>
        /// Releases the player only after a 500 ms delay; being async void, it returns to its
        /// caller before the release happens.
        /// </summary>
        public async void Stop()
        {
            await Task.Delay(500);

            if (_mediaPlayer != null)
            {
                _mediaPlayer.Completion -= _mediaPlayer_Completion;
                _mediaPlayer.Release();
            }

            _mediaPlayer = null;

            Freq = -1;
        }

        public bool PlayBeep(int freq)
        {
            if (Freq!=freq)
            {
                var id = Resource.Raw.beeplowhi;
                if (freq == 0)
                    id = Resource.Raw.beeplow;

                if (_mediaPlayer == null)
                {
                    _mediaPlayer = MediaPlayer.Create(Application.Context, id);

                    _mediaPlayer.SetVolume(5f,5f);
                    _mediaPlayer.Start();

                    Freq = freq;
                    _mediaPlayer.Completion += _mediaPlayer_Completion;
                }
                else
                {
                    // A new sound needs a new player, because MediaPlayer.Create binds the player
                    // to one resource, so the old one is reset and released first.
                    _mediaPlayer.Reset();
                    _mediaPlayer.Release();

                    _mediaPlayer = MediaPlayer.Create(Application.Context, id);
                    _mediaPlayer.SetVolume(5f,5f);
                    _mediaPlayer.Start();

                    Freq = freq;
                    _mediaPlayer.Completion += _mediaPlayer_Completion;
                }
            }

            return true;
        }

        private async void _mediaPlayer_Completion(object sender, System.EventArgs e)
        {
            // After the delay, a null player or Freq of -1 set by Stop ends the repeat.
            await Task.Delay(Freq);

            if (_mediaPlayer != null && Freq != -1)
            {
                _mediaPlayer.Start();
            }
        }
    }
}
