using System;
using System.Text;

namespace ZenleRa.Utilitys {
    /// <summary>
    /// Classe responsável por formatar uma palavra removendo os caracteres especiais no final.
    /// </summary>
    public static class RemoveSpecialCharacters {
        /// <summary>
        /// Remove os caracteres especiais no final
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public static string Encode(string word) {
            // Faz a conversão da palavra para o Content Type iso-8859-8 - aceita caracteres especiais.
            byte[] characteresEncoded = System.Text.Encoding.GetEncoding("iso-8859-8").GetBytes(word.ToLower());
            // Converte novamente a palavra com os caracteres adquiridos acima.
            return System.Text.Encoding.GetEncoding("iso-8859-8").GetString(characteresEncoded);
        }        
    }
}
