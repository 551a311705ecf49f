using System;

namespace GameReaderCommon
{
    public class Opponent
    {
    }
}
