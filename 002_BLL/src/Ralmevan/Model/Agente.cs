/*
 * Holds a single URI string; its format is not checked here.
 */
using System;

namespace Ralmevan.Model
{
    public class Agente
    {
        public String URI { get; set; }
    }
}
