namespace Tiger.Common
{
    ///the Bank to calculate exchange rate between currencies
    public interface Bank
    {
        /// <summary>
        /// Uses decimal so rates carry no binary floating-point rounding.
        /// </summary>
        decimal ExchangeRate(Currency c1, Currency c2);
    }
}
