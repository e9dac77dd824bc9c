/*
 * Contract for playing a default sound or a named audio file.
 */
using System;

namespace MobileAppMvvm.Interfaces
{
    public interface IAudio
    {
        void PlaySound();
        void PlayAudioFile(String fileName);
    }

}
