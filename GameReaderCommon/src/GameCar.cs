/*
 * Holds a car's display name and its picture as raw bytes.
 */
using System;

namespace GameReaderCommon
{
    public class GameCar
    {
        public String Name { get; set; }
        public byte[] Picture { get; set; }
    }
}
