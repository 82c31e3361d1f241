/*
 * Holds fixed pools of partner names and spoken lines, one array per situation, plus a Pick helper
 * that returns a random entry. The partner module calls Pick with its own Random when it names a
 * recruit or shows a subtitle.
 */
using System;

namespace TropicalMod.Modules.Partner
{
    /// <summary>Frases de gangueira brasileira pros diálogos ambientes do parceiro.</summary>
    public static class PartnerTexts
    {
        /// <summary>
        /// Readonly fixes only the array reference, so any code reaching this public field can
        /// still overwrite its elements.
        /// </summary>
        public static readonly string[] FemaleNames =
        {
            "Rosa", "Jessica", "Dandara", "Bia", "Lorena", "Kelly"
        };

        public static readonly string[] MaleNames =
        {
            "Tonhao", "Marcao", "Juninho", "Wesley", "Careca", "Batata"
        };

        public static readonly string[] Recruited = new[]
        {
            "Fechou. Mas se der ruim, eu nao te conheco.",
            "Bora. Metade de tudo e minha, hein.",
            "Finalmente alguem com coragem nessa cidade."
        };

        public static readonly string[] Dismissed = new[]
        {
            "Valeu pela parceria. Ou nao.",
            "Ta bom, ta bom. Me liga."
        };

        /// <summary>
        /// WantedUp and PartnerKill lines are spoken without force, so the six-second chatter
        /// cooldown may drop them. Every other pool is forced through.
        /// </summary>
        public static readonly string[] WantedUp = new[]
        {
            "SUJOU! SUJOU!",
            "Ta chovendo viatura, acelera!",
            "Eu falei pra nao fazer isso aqui!",
            "Ah pronto, agora sim."
        };

        public static readonly string[] Escaped = new[]
        {
            "HAHA! Despistamos!",
            "Somos bons demais nisso.",
            "Proxima vez eu dirijo."
        };

        public static readonly string[] PartnerKill = new[]
        {
            "Esse ai ja era.",
            "Um a menos.",
            "Viu isso? Viu?!"
        };

        public static readonly string[] HurtByPlayer = new[]
        {
            "EI! Ta maluco?!",
            "Mira pro outro lado, ze!",
            "Faz isso de novo pra voce ver."
        };

        public static readonly string[] Abandoned = new[]
        {
            "Vai me deixar aqui mesmo?!",
            "Volta aqui!"
        };

        public static readonly string[] Warning = new[]
        {
            "Ta ficando dificil confiar em voce...",
            "Mais uma dessas e eu to fora."
        };

        public static readonly string[] BetrayalWindup = new[]
        {
            "Sabe de uma coisa? Cansei de voce.",
            "Nada pessoal... sao negocios.",
            "Desculpa, parceiro. A recompensa ta alta."
        };

        /// <summary>
        /// Random.Next(n) returns 0 to n-1, so for the three Escaped lines the index is 0, 1 or 2.
        /// An empty array gives Next(0) = 0, and the indexing throws.
        /// </summary>
        public static string Pick(Random rng, string[] list) { return list[rng.Next(list.Length)]; }
    }
}
