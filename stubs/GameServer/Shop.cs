// Stand-in for the game's server: the dress-up shop (items, categories, purchases, outfit) and the bank (packs, in-app purchases).
namespace GameServer;

public static partial class Endpoints
{
    public static void MapShop(Server s)
    {
        s.Auth("GET", "dressup/categories", c => new
        {
            bodies = c.Content.Bodies.Select(b => Category(c, b)).ToList(),
            clothes = c.Content.Clothes.Select(b => Category(c, b)).ToList(),
        });

        s.Auth("GET", "dressup/items", c => new
        {
            items = c.Content.Items.Select(i => new
            {
                id = i.id,
                is_sale = i.is_sale,
                item_category_id = i.category,
                item_package_id = 0,
                media = new { icon = c.Asset(i.icon), image = c.Asset(i.image) },
                name = i.name,
                @new = i.@new,
                owned = c.Avatar.OwnedItems.Contains(i.id),
                price = i.price,
                state = 1,
            }).ToList(),
        });

        s.Auth("GET", "dressup/owned", c => new
        {
            dressing = c.Avatar.OwnedItems.Select(id => ItemInfo(c, c.Content.Item(id))).ToList(),
        });

        s.Auth("GET", "dressup/avatar", c => new
        {
            bodies = c.Avatar.Bodies.Select(id => ItemInfo(c, c.Content.Item(id))).ToList(),
            dressup = c.Avatar.Dressup.Select(id => ItemInfo(c, c.Content.Item(id))).ToList(),
            ratio = c.Content.Number("dressup.ratio"),
            bottom = 0,
        });

        // Saves the worn outfit: owned items only, one per category, bodies and clothes in their own lists.
        s.Auth("PUT", "dressup/avatar", c =>
        {
            List<int> Ids(string key) => c.Json[key]?.AsArray().Select(n => (int)n).ToList() ?? new List<int>();
            var bodies = Ids("bodies");
            var dressup = Ids("dressup");
            var categories = new HashSet<int>();
            foreach (int id in bodies.Concat(dressup))
            {
                var item = c.Content.Item(id) ?? throw new Refused("Unknown item " + id + ".");
                if (!c.Avatar.OwnedItems.Contains(id)) throw new Refused("You don't own " + item.name + ".");
                if (!categories.Add(item.category)) throw new Refused("Only one item of a kind can be worn.");
                bool isBody = c.Content.Bodies.Any(b => b.id == item.category);
                if (isBody != bodies.Contains(id)) throw new Refused(item.name + " is in the wrong list.");
            }
            c.Avatar.Bodies = bodies;
            c.Avatar.Dressup = dressup;
            return new { message = "Outfit saved.", bodies, dressup };
        });

        // Buys an item with energy; a watched video takes the discount off the price.
        s.Auth("POST", "dressup/items/{id}/buy", c =>
        {
            var item = c.Content.Item(c.RouteInt("id")) ?? throw new Refused("This item does not exist.");
            if (c.Avatar.OwnedItems.Contains(item.id)) throw new Refused("You already own this item.");
            int price = c.QueryFlag("video") ? item.price * (100 - c.Content.Int("dressup.video_discount_percent")) / 100 : item.price;
            if (!Spend(c.Avatar, price)) throw new Refused("You don't have enough energy for this item.");
            c.Avatar.OwnedItems.Add(item.id);
            return new { message = item.name + " bought for " + price + "." };
        });

        s.Open("GET", "bank", c =>
        {
            var packs = c.Content.Bank.OrderBy(p => p.displayOrder).ToList();
            return new
            {
                items = packs.Select(p => new { id = p.id, title = p.title, reward = p.reward, price = p.price, bonus = p.bonus, displayOrder = p.displayOrder }).ToList(),
                bestProductIndex = packs.FindIndex(p => p.id == c.Content.BestPack),
            };
        });

        // Credits a store purchase once per purchase token, and only one the store knows as paid.
        s.Auth("POST", "bank/purchase", c =>
        {
            string productId = c.Field("productId"), token = c.Field("purchaseToken");
            var pack = c.Content.Bank.FirstOrDefault(p => p.id == productId) ?? throw new Refused("Unknown product " + productId + ".");
            if (token == "") throw new Refused("The purchase has no token.");
            if (!c.State.PaidTokens.Contains(token)) throw new Refused("The store has no payment for this purchase.");
            bool duplicate = c.State.Purchases.Contains(token);
            int reward = pack.reward + pack.bonus;
            if (!duplicate)
            {
                c.State.Purchases.Add(token);
                c.Avatar.PurchaseTokens.Add(token);
                c.Avatar.EnergyPremium += reward;
            }
            return new
            {
                duplicate,
                purchase = new
                {
                    id = c.Field("transactionId"), name = pack.title, sku = pack.id, category = "energy",
                    price = pack.price, currency = pack.currency, reward, quantity = 1,
                },
            };
        });

        // Records one step of a purchase; the first (init) gets a new purchase id.
        s.Auth("POST", "bank/report/{state}", c =>
        {
            int purchaseId = int.TryParse(c.Field("purchase_id"), out int id) && id > 0 ? id : c.State.NewPurchaseId();
            var report = new Dictionary<string, string> { ["state"] = c.Route("state"), ["purchase_id"] = purchaseId.ToString(), ["avatar"] = c.Avatar.Id.ToString() };
            foreach (var field in c.Json) report[field.Key] = field.Value?.ToString() ?? "";
            report["purchase_id"] = purchaseId.ToString();
            c.State.IapReports.Add(report);
            return new { success = true, purchase_id = purchaseId };
        });
    }

    static object Category(Call c, ShopCategory cat) => new { id = cat.id, key = cat.key, name = cat.name, icon = c.Asset(cat.icon) };

    static object ItemInfo(Call c, ShopItem i) => new
    {
        id = i.id, item_category_id = i.category, price = i.price,
        media = new { icon = c.Asset(i.icon), image = c.Asset(i.image) },
    };
}
