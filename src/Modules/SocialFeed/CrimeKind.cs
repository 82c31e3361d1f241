namespace TropicalMod.Modules.SocialFeed
{
    /// <summary>Tipos de evento do SocialFeed.</summary>
    public enum CrimeKind
    {
        /// <summary>
        /// Members number from Kill = 0 in declaration order, so inserting one renumbers all that
        /// follow.
        /// </summary>
        Kill,       // player matou um ped
        CopKill,    // player matou um policial
        CarJack,    // player roubou um carro
        WantedUp,   // wanted subiu
        Escaped,    // wanted voltou a 0 depois de ter tido estrela(s)
        Speeding,   // player em alta velocidade
        Stunt,      // manobra / salto
        Wasted,     // player morreu
        Busted      // player foi preso
    }
}
