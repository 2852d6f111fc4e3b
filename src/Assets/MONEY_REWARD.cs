// The real-money coin window: buying a coin pack asks the billing and, once paid, consumes the pack into coins.
using Assets.Online;
using Assets.Online.InApp;
using UnityEngine;
using UnityEngine.UI;

internal class MONEY_REWARD : StaticField<MONEY_REWARD>, ESCAPECALLER
{
    public WindowsBackwardAnimator animator;
    public Text money_text;
    public ParticleSystem moneyParts;

    private ISubMenu sub;

    public void Open()
    {
        // Prevents the escaper from being registered a second time while the window is already
        // open.
        if (animator.NowOpen) return;
        animator.Open();
        SoundManager.get.MenuBlast();
        MainManager.get.EventBraker(null, null);
        // Stored so that BackAction removes the escaper from this same menu state.
        sub = MenuManager.get.currentMenuState;
        MainManager.get.AddEscaper(sub, this);
        Refresh();
    }

    public void BackAction()
    {
        if (!animator.NowOpen) return;
        animator.Close();
        SoundManager.get.MenuBlast();
        MainManager.get.EventBraker(null, null);
        MainManager.get.RemoveEscaper(sub, this);
        MenuManager.get.RefreshWindows(-1);
    }

    public void Buy(int index)
    {
        // The index selects a product id from SessionManager's list. An index outside that list
        // throws.
        string id = SessionManager.get.IDs[index];
        // Only a purchase the billing reports as paid is consumed. Otherwise the denial sound
        // plays and nothing else changes.
        if (!InAppBilling.IsPaid(id))
        {
            SoundManager.get.ShopDenay();
            return;
        }
        SessionManager.get.Consume(id);
        moneyParts.Play(true);
        SoundManager.get.MONEY_GET();
        // Refresh runs after Consume, so the text shows the balance with the pack included.
        Refresh();
        MenuManager.get.RefreshWindows(-1);
    }

    private void Refresh()
    {
        money_text.text = Store.get.GetMoney().ToString();
    }
}
