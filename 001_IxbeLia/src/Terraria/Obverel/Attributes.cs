/*
 * Declares two custom attribute classes, each holding one readonly string-based field.
 */
using System;

namespace Terraria.Obverel
{
    //制作者名单
    internal class 制作者名单Attribute : Attribute
    {
        public readonly string[] Names;
    }
    public class 我们在看着你Attribute:Attribute
    {
        public readonly string Info;
    }
}
