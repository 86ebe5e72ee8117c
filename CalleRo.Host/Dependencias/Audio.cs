// Stand-in for the phone's sound player: this machine has no speaker for the app, so a sound
// "plays" when its file exists and is of the asked kind (MP3 / WAV header); the screen is told.
using System;
using System.IO;
using System.Linq;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    public class Audio : IAudio
    {
        public bool PlayMp3File(string fileName) =>
            Tocar(fileName, cabecalho => cabecalho.Take(3).SequenceEqual(new byte[] { 0x49, 0x44, 0x33 })   // "ID3" tag
                                         || (cabecalho[0] == 0xFF && (cabecalho[1] & 0xE0) == 0xE0));      // frame sync

        public bool PlayWavFile(string fileName) =>
            Tocar(fileName, cabecalho => cabecalho.Take(4).SequenceEqual(new byte[] { 0x52, 0x49, 0x46, 0x46 })   // "RIFF"
                                         && cabecalho.Skip(8).Take(4).SequenceEqual(new byte[] { 0x57, 0x41, 0x56, 0x45 })); // "WAVE"

        static bool Tocar(string arquivo, Func<byte[], bool> formatoValido)
        {
            if (string.IsNullOrEmpty(arquivo) || !File.Exists(arquivo))
                return false;

            var cabecalho = new byte[12];
            using (var leitor = File.OpenRead(arquivo))
                if (leitor.Read(cabecalho, 0, cabecalho.Length) < cabecalho.Length)
                    return false;

            if (!formatoValido(cabecalho))
                return false;
            Console.WriteLine($"[sound] {Path.GetFileName(arquivo)}");
            return true;
        }
    }
}
