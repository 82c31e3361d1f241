/*
 * Static lookup data and helpers for the feed: base follower gains per event kind, random post
 * texts and author handles, and compact count formatting. The social feed module combines these in
 * Emit, and the HUD calls FormatCount for followers and likes.
 */
using System;
using System.Collections.Generic;

namespace TropicalMod.Modules.SocialFeed
{
    /// <summary>Catálogo de posts por tipo de crime. {stars} é substituído na hora.</summary>
    public static class SocialFeedTexts
    {
        /// <summary>
        /// Gives the starting follower gain, before Emit applies its stars, combo and random
        /// factors. Any kind without a case, including death and arrest, returns 0; Emit computes
        /// the losses for those two separately.
        /// </summary>
        public static int BaseFollowers(CrimeKind kind)
        {
            switch (kind)
            {
                case CrimeKind.Kill: return 40;
                case CrimeKind.CopKill: return 150;
                case CrimeKind.CarJack: return 60;
                case CrimeKind.WantedUp: return 100;
                case CrimeKind.Escaped: return 400;
                case CrimeKind.Speeding: return 50;
                case CrimeKind.Stunt: return 120;
                default: return 0;
            }
        }

        public static string RandomText(Random rng, CrimeKind kind, int stars)
        {
            // Every kind passed in needs a Templates entry, or the indexer throws
            // KeyNotFoundException. One template is picked uniformly and {stars} is replaced,
            // which only the WantedUp and Escaped texts contain.
            string[] pool = Templates[kind];
            return pool[rng.Next(pool.Length)].Replace("{stars}", stars.ToString());
        }

        /// <summary>
        /// Picks uniformly from Handles, so the same handle can repeat on consecutive posts.
        /// </summary>
        public static string RandomHandle(Random rng) => Handles[rng.Next(Handles.Length)];

        public static string FormatCount(long n)
        {
            // The "0.#" format keeps at most one decimal and drops a trailing zero: 1,234,567
            // gives "1.2 mi", 1,000 gives "1 mil", and 999 stays "999". The decimal separator
            // follows the current culture.
            if (n >= 1_000_000) return (n / 1_000_000.0).ToString("0.#") + " mi";
            if (n >= 1_000) return (n / 1_000.0).ToString("0.#") + " mil";
            return n.ToString();
        }

        /// <summary>
        /// Author names shown on posts, picked at random by RandomHandle.
        /// </summary>
        public static readonly string[] Handles =
        {
            "@tia_do_zap", "@fofoqueira_de_rockford", "@motoboy_ls", "@vespucci_vibes",
            "@paulinho.camera", "@crente_de_sandy", "@grove_st_noticias", "@vinewood.gata",
            "@coach_quantico", "@seu_ze_da_banca", "@gamer_de_paleto", "@ls_alerta_24h",
            "@influencer_falido", "@tiozao_do_churras", "@turista_perdido", "@bombeiro_de_folga"
        };

        /// <summary>
        /// Post texts for each event kind. RandomText fills {stars} with the star count that Emit
        /// passes, which is never below 1.
        /// </summary>
        private static readonly Dictionary<CrimeKind, string[]> Templates = new Dictionary<CrimeKind, string[]>
        {
            [CrimeKind.Kill] = new[]
            {
                "acabei de ver um cara apagar outro no meio da rua. LS ta impossivel",
                "gente o maluco simplesmente... eu to tremendo",
                "alguem conhece esse doido? foi aqui perto de casa",
                "minha mae disse pra eu nao sair hoje. ela tava certa",
            },
            [CrimeKind.CopKill] = new[]
            {
                "ELE DERRUBOU UM POLICIAL AO VIVO",
                "a LSPD vai ficar MUITO brava com isso",
                "eu so queria comprar pao e vi ISSO",
            },
            [CrimeKind.CarJack] = new[]
            {
                "o cara tirou a pessoa do carro e saiu cantando pneu kkkkk",
                "esse carro... era MEU carro...",
                "roubo de carro em plena luz do dia, cade a policia?",
                "test drive agressivo demais",
            },
            [CrimeKind.WantedUp] = new[]
            {
                "helicoptero passando aqui na rua, o que ta acontecendo??",
                "{stars} estrelas e subindo, alguem para esse homem",
                "tem viatura pra todo lado, fiquem em casa",
            },
            [CrimeKind.Escaped] = new[]
            {
                "a policia perdeu ele DE NOVO. lenda",
                "fugiu de {stars} estrelas e ninguem vai falar nada?",
                "a LSPD precisa de um curso urgente",
            },
            [CrimeKind.Speeding] = new[]
            {
                "passou um carro aqui a uns 200 por hora, quase morri",
                "radar? nao conheco",
                "o motoboy mais rapido de LS",
            },
            [CrimeKind.Stunt] = new[]
            {
                "O CARRO VOOU. eu filmei. vai viralizar",
                "isso nao e fisica, e fe",
                "aterrissou melhor que aviao da LS Air",
            },
            [CrimeKind.Wasted] = new[]
            {
                "e assim termina a carreira do influencer mais caotico de LS",
                "F no chat",
                "ele tinha tanto potencial...",
            },
            [CrimeKind.Busted] = new[]
            {
                "PRESO AO VIVO kkkkkkk",
                "vai fazer live da cadeia agora",
                "a casa caiu pro nosso amigo",
            },
        };
    }
}
