/*
 * Fills the game's global recipe table with custom recipes and decides at run time whether a
 * recipe may be crafted. Recipes are built one at a time in a shared static STWRecipe. Each block
 * sets the output, ingredients, station and flags, then AddRecipe stores the instance in
 * Main.recipe at Recipe.numRecipes, advances the count and starts a fresh one, so a block must be
 * complete before it calls AddRecipe. Two helpers cover the ore-to-bar and bar-to-item patterns,
 * and many stack sizes come from XP methods that read the output item. findSTWRecipes later reads
 * a stored recipe by index and checks the local player against it.
 */
using Terraria;
using Terraria.STWID;
using Terraria.ID;

namespace Terraria.STW
{
    /// <summary>
    /// Derives from Recipe so its instances can be stored directly in Main.recipe. Every member is
    /// static, and an instance exists only as the recipe under construction held in newRecipe.
    /// </summary>
    class STWRecipe : Recipe
    {
        /// <summary>
        /// The recipe currently being filled in. Blocks write into it, and AddRecipe hands it to
        /// Main.recipe and replaces it. Fields a block leaves unset therefore start from a new
        /// STWRecipe's defaults, not from the previous recipe. Only one recipe can be under
        /// construction at a time.
        /// </summary>
        private static STWRecipe newRecipe = new STWRecipe();
        /// <summary>
        /// Registers one recipe group of six item types under the name "Fish" and publishes its id
        /// through RecipeGroupID.Fish. Code that refers to the group through that field must run
        /// after this method, or it reads whatever the field held before.
        /// </summary>
        public static void SetupRecipeGroupsSTW()
        {
            // The first argument is a delegate rather than a string, so the group's display text
            // is produced by calling it. Here it always yields the same literal.
            RecipeGroup fishGroup = new RecipeGroup(() => "Any Fish", new int[]
            {
                2299,	//Item 2299
                2300,	//Item 2300
                2301,	//Item 2301
                2298,	//Item 2298
                2297,	//Item 2297
                2290,	//Item 2290
            });
            // RegisterGroup returns the id given to the new group. Storing it in
            // RecipeGroupID.Fish is what lets other code refer to the group without repeating the
            // name.
            RecipeGroupID.Fish = RecipeGroup.RegisterGroup("Fish", fishGroup);
		}
		
        /// <summary>
        /// Appends the custom recipes in a fixed order, so each recipe's index in Main.recipe
        /// depends on how many came before it, and moving a block moves the indices of everything
        /// after it. findSTWRecipes receives such an index but decides by the created item's type.
        /// The method ends by appending the conversion recipes from AddInstanceRecipes.
        /// </summary>
        public static void SetupSTWRecipes()
        {
            // First of three recipes with one shape: an output, a number of item 22 computed from
            // that output, one of a second item, all at tile 16. The three differ only in the
            // pairing of output and second ingredient: 4147 with 4144, 4148 with 4145, and 4149
            // with 4146.
            newRecipe.createItem.SetDefaults(4147);
            newRecipe.requiredItem[0].SetDefaults(22);
            // XP.barsPerItem reads newRecipe.createItem, so the output must already be set by the
            // SetDefaults call above. If the two lines were swapped, the cost would be sized from
            // the fresh instance's default item instead.
            newRecipe.requiredItem[0].stack = XP.barsPerItem(newRecipe.createItem);
            newRecipe.requiredItem[1].SetDefaults(4144);
            newRecipe.requiredItem[1].stack = 1;
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4148);
            newRecipe.requiredItem[0].SetDefaults(22);
            newRecipe.requiredItem[0].stack = XP.barsPerItem(newRecipe.createItem);
            newRecipe.requiredItem[1].SetDefaults(4145);
            newRecipe.requiredItem[1].stack = 1;
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4149);
            newRecipe.requiredItem[0].SetDefaults(22);
            newRecipe.requiredItem[0].stack = XP.barsPerItem(newRecipe.createItem);
            newRecipe.requiredItem[1].SetDefaults(4146);
            newRecipe.requiredItem[1].stack = 1;
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            
            // Item 3199 takes a fixed 2 of item 3976 and 1 of item 3975 at tile 498. The mirror
            // loop further down uses the same ingredient pair with a computed count. When crafting
            // is disabled, findSTWRecipes lets this item through only once the FrozenMirror quest
            // status is exactly 999.
            newRecipe.createItem.SetDefaults(3199);
            newRecipe.requiredItem[0].SetDefaults(3976);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(3975);
            newRecipe.requiredItem[1].stack = 1;
            // Tile 498 is used only here, by the extra recipe for item 3509, and by the mirror
            // loop.
            newRecipe.requiredTile[0] = 498;
            AddRecipe();
            
            // This recipe for item 53 is the one findSTWRecipes ties to the player's position.
            // With crafting disabled, it passes only on the map named in that method and inside
            // one of its eight areas. No station is set, so requiredTile[0] keeps the fresh
            // instance's default, and one item 31 makes exactly one item 53.
            newRecipe.createItem.SetDefaults(53);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(31);
            newRecipe.requiredItem[0].stack = 1;
            AddRecipe();
            
            // Produces item 40 from item 9 with no station. Only the output stack is computed; the
            // ingredient's stack is left at whatever SetDefaults gives it.
            newRecipe.createItem.SetDefaults(40);
            // XP.itemsMade reads the output item itself, so this line must follow the SetDefaults
            // call on createItem.
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(9);
            // anyWood lets the requirement for item 9 be met by other woods, as the base Recipe
            // flag defines. It is set on this instance only, so it does not carry over once
            // AddRecipe replaces newRecipe.
            newRecipe.anyWood = true;
            AddRecipe();
            // Start of a series of 21 recipes with one shape, all at tile 16. The output stack is
            // XP.itemsMade(output), the first ingredient is one unit of a material, and the second
            // is item 40 in that same computed amount. Because both stacks use the same call on
            // the same createItem, each item produced consumes one item 40. For example, if
            // itemsMade returned 5, five outputs would cost one unit of material and five item 40.
            newRecipe.createItem.SetDefaults(3797);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(20);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            // The cost is recomputed from createItem rather than read from createItem.stack. The
            // one-to-one ratio therefore holds only while the output is not changed between the
            // two calls.
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3798);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(703);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3799);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(22);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3800);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(704);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3801);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(21);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3802);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(705);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3803);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(19);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3804);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(706);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3805);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(57);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3806);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1257);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3877);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(117);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3878);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(3879);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3807);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(175);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3808);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(381);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3809);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1184);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3810);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(382);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3811);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1191);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3812);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(391);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3813);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1198);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3814);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1225);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(1235);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1006);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(40);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            // A second series of 21 recipes. It walks the same list of first ingredients in the
            // same order as the item-40 series, with item 1432 in place of item 40 and a different
            // output for each material. The same one-to-one ratio between items produced and item
            // 1432 consumed holds here.
            newRecipe.createItem.SetDefaults(3996);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(20);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3997);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(703);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3998);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(22);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3999);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(704);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(278);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(21);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4000);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(705);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4001);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(19);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4002);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(706);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4003);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(57);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4004);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1257);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4005);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(117);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4006);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(3879);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4007);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(175);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4008);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(381);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4009);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1184);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4010);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(382);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4011);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1191);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4012);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(391);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4013);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1198);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4014);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1225);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            newRecipe.createItem.SetDefaults(1179);
            newRecipe.createItem.stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredItem[0].SetDefaults(1006);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(1432);
            newRecipe.requiredItem[1].stack = XP.itemsMade(newRecipe.createItem);
            newRecipe.requiredTile[0] = 16;
            AddRecipe();
            
            // Makes 3 of item 8 from one item 23 and item 9 with anyWood set. No station is set,
            // and the stack of item 9 is left at whatever SetDefaults gives it.
            newRecipe.createItem.SetDefaults(8);
            newRecipe.createItem.stack = 3;
            newRecipe.requiredItem[0].SetDefaults(23);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(9);
            newRecipe.anyWood = true;
            AddRecipe();
            
            // Parallel arrays read by the same index: woodItems[i] costs woodCosts[i] of item 9.
            // Both hold seven entries. If woodCosts were shorter, the loop would throw
            // IndexOutOfRangeException; costs beyond woodItems.Length are ignored.
            int[] woodItems = new int[] { 2289, 727, 728, 729, 24, 39, 3876 };
            int[] woodCosts = new int[] { 10, 10, 20, 15, 10, 10, 10 };
            for (int i = 0; i < woodItems.Length; i++)
            {
            		// For i = 2 this makes item 728 from 20 of item 9, and for i = 3 it makes item
            		// 729 from 15. The output stack is not set, and unlike the other recipes using
            		// item 9, this loop does not set anyWood. Tile 18 appears nowhere else in this
            		// method.
            		newRecipe.createItem.SetDefaults(woodItems[i]);
            		newRecipe.requiredItem[0].SetDefaults(9);
            		newRecipe.requiredItem[0].stack = woodCosts[i];
            		newRecipe.requiredTile[0] = 18;
            		AddRecipe();
            }
            // Makes 2 of item 480 from one item 9 at tile 106, with anyWood set. When crafting is
            // disabled, findSTWRecipes requires the MinecartMadness quest status to be at least 1
            // and its quest data entry 2 to be above zero.
            newRecipe.createItem.SetDefaults(480);
            newRecipe.createItem.stack = 2;
            newRecipe.requiredItem[0].SetDefaults(9);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredTile[0] = 106;
            newRecipe.anyWood = true;
            AddRecipe();
            
            // Each metal section follows the same order: a smelting recipe that turns ore into the
            // bar, then AddBarRecipes for the items made from that bar. The third argument is a
            // value that XP.oresPerBar turns into the ore count; it is not the count itself.
            AddSmeltingRecipe(20, 12, 5);
            // An extra recipe for item 3509 from one item 20 and one item 4122 at tile 498. Item
            // 3509 is also the first entry in the AddBarRecipes list below, so it ends up with two
            // recipes: this one and a bar-only one at tile 16.
            newRecipe.createItem.SetDefaults(3509);
            newRecipe.requiredItem[0].SetDefaults(20);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(4122);
            newRecipe.requiredItem[1].stack = 1;
            newRecipe.requiredTile[0] = 498;
            AddRecipe();
            AddBarRecipes(20, 3509, 3506, 89, 80, 76, 3508, 3507, 3898, 3504, 3909, 3930, 3951, 4051);
            
            // Bar 703 is given the same value 5 as bar 20, so both pass the same argument to
            // XP.oresPerBar.
            AddSmeltingRecipe(703, 699, 5);
            AddBarRecipes(703, 3503, 3500, 687, 688, 689, 3502, 3501, 3899, 3498, 3910, 3931, 3952, 4052);
            
            // The bars are paired by value in the same way further down: 22 and 704 share 9, 21
            // and 705 share 12, 19 and 706 share 18, and 57 and 1257 share 30.
            AddSmeltingRecipe(22, 11, 9);
            AddBarRecipes(22, 1, 10, 90, 81, 77, 4, 6, 3900, 99, 3911, 3932, 3953, 4053);
            // Item 2340 needs one item 22 and one item 9 at tile 16, with both anyWood and
            // anyIronBar set, so both requirements accept the related items those base Recipe
            // flags define. findSTWRecipes requires the MinecartMadness quest status to be at
            // least 1 and quest data entry 0 to be above zero.
            newRecipe.createItem.SetDefaults(2340);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(22);
            newRecipe.requiredItem[0].stack = 1;
            newRecipe.requiredItem[1].SetDefaults(9);
            newRecipe.requiredItem[1].stack = 1;
            newRecipe.requiredTile[0] = 16;
            newRecipe.anyWood = true;
            newRecipe.anyIronBar = true;
            AddRecipe();
            
            AddSmeltingRecipe(704, 700, 9);
            AddBarRecipes(704, 3497, 3494, 690, 691, 692, 3496, 3495, 3901, 3492, 3912, 3933, 3954, 4054);
            
            AddSmeltingRecipe(21, 14, 12);
            // Bar 21's items are registered in two AddBarRecipes calls with the mirror loop in
            // between. The split only affects where those recipes land in Main.recipe.
            AddBarRecipes(21, 3515, 3512, 91, 82, 78);
            // Three outputs, each costing XP.barsPerItem(output) of item 3976 plus one item 3975
            // at tile 498. findSTWRecipes gates 4177 on a FrozenMirror status of at least 5 with
            // quest data entry 8 equal to 1. It gates 4182 and 4183 on a FrozenMirror status of
            // exactly 999.
            int[] mirrorItems = new int[] { 4177, 4182, 4183 };
            for (int i = 0; i < mirrorItems.Length; i++)
            {
            		newRecipe.createItem.SetDefaults(mirrorItems[i]);
            		newRecipe.requiredItem[0].SetDefaults(3976);
            		// Like the other barsPerItem calls, this depends on createItem having been set
            		// by SetDefaults on the first line of the loop body.
            		newRecipe.requiredItem[0].stack = XP.barsPerItem(newRecipe.createItem);
            		newRecipe.requiredItem[1].SetDefaults(3975);
            		newRecipe.requiredItem[1].stack = 1;
            		newRecipe.requiredTile[0] = 498;
            		AddRecipe();
            }
            AddBarRecipes(21, 3514, 3513, 3902, 3510, 3913, 3934, 3955, 4055);
            
            AddSmeltingRecipe(705, 701, 12);
            AddBarRecipes(705, 3491, 3488, 693, 694, 695, 3490, 3489, 3903, 3486, 3914, 3935, 3956, 4056);
            
            AddSmeltingRecipe(19, 13, 18);
            AddBarRecipes(19, 3521, 3518, 92, 83, 79, 3520, 3519, 3904, 3516, 3915, 3936, 3957, 4057);
            
            AddSmeltingRecipe(706, 702, 18);
            AddBarRecipes(706, 3485, 3482, 696, 697, 698, 3484, 3483, 3905, 3480, 3916, 3937, 3958, 4058);
            
            // Ores 56 and 880, smelted here, reappear as alternative third ingredients for item
            // 292 among the tile 13 recipes. Ores 11 and 700 play the same role for item 3825.
            AddSmeltingRecipe(57, 56, 30);
            AddBarRecipes(57, 103, 45, 102, 3882, 3881, 101, 100, 46, 3972, 44, 3917, 3938, 3959);
            
            AddSmeltingRecipe(1257, 880, 30);
            AddBarRecipes(1257, 798, 799, 792, 3884, 3883, 793, 794, 795, 802, 796, 3918, 3939, 3960);
            
            // Bar 117's items are spread over four calls. AddBarRecipes simply loops over its
            // list, so this registers the same recipes in the same order as one call with the four
            // lists joined.
            AddSmeltingRecipe(117, 116, 48);
            AddBarRecipes(117, 3977, 3978, 3979, 3980, 3981, 3982);
            AddBarRecipes(117, 204, 3885, 123, 3886, 124, 125);
            AddBarRecipes(117, 198, 199, 200, 201, 202, 203);
            AddBarRecipes(117, 3906, 3983, 3919, 3940, 3961);
            
            // Bar 3879 uses the value 78 and bar 175 uses 126, the largest value passed to
            // AddSmeltingRecipe in this method.
            AddSmeltingRecipe(3879, 173, 78);
            AddBarRecipes(3879, 3896, 3889, 3891, 3890, 3892, 3893, 3894, 3907, 3895, 3920, 3941, 3962);
            
            AddSmeltingRecipe(175, 174, 126);
            AddBarRecipes(175, 122, 217, 231, 3888, 3887, 232, 233, 121, 3908, 120, 3921, 219, 3963);
            
            // First step of a four-step chain at tile 13: item 28 from item 5, three item 23 and
            // one item 126. Each later step takes two of the previous output plus one more
            // ingredient. One item 3973 therefore traces back to 2 item 499, 4 item 188 and 8 item
            // 28, and those 8 item 28 cost 24 item 23 and 8 item 126.
            newRecipe.createItem.SetDefaults(28);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(5);
            // requiredItem[0] here, and several later ingredients, get no stack line, so their
            // amount is whatever SetDefaults leaves. Item 23 is explicitly set to 3.
            newRecipe.requiredItem[1].SetDefaults(23);
            newRecipe.requiredItem[1].stack = 3;
            newRecipe.requiredItem[2].SetDefaults(126);
            newRecipe.requiredItem[2].stack = 1;
            // AddRecipe checks for tile 13, so this recipe and every later one with tile 13 in the
            // first station slot is flagged alchemy when stored.
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // The stack of 1 set for item 28 in the previous block does not carry over to this new
            // instance. The amount of item 188 made is whatever SetDefaults(188) leaves.
            newRecipe.createItem.SetDefaults(188);
            newRecipe.requiredItem[0].SetDefaults(28);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(183);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(499);
            newRecipe.requiredItem[0].SetDefaults(188);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(502);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3973);
            newRecipe.requiredItem[0].SetDefaults(499);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(526);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // A second chain with the same shape and the same extra ingredient at each step (183,
            // then 502, then 526). It starts from item 3897 instead of item 5 and ends in item
            // 2209 instead of 3973.
            newRecipe.createItem.SetDefaults(110);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(3897);
            newRecipe.requiredItem[1].SetDefaults(23);
            newRecipe.requiredItem[1].stack = 3;
            newRecipe.requiredItem[2].SetDefaults(126);
            newRecipe.requiredItem[2].stack = 1;
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(189);
            newRecipe.requiredItem[0].SetDefaults(110);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(183);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(500);
            newRecipe.requiredItem[0].SetDefaults(189);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(502);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2209);
            newRecipe.requiredItem[0].SetDefaults(500);
            newRecipe.requiredItem[0].stack = 2;
            newRecipe.requiredItem[1].SetDefaults(526);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Adds one recipe per entry of STWItemSets.edibleFish, each turning one fish into item
            // 2425 at tile 96. An empty set adds none, and a fish listed twice gets two identical
            // recipes. Item 2425 is used later as an ingredient for item 3840.
            for (int i = 0; i < Terraria.STWID.STWItemSets.edibleFish.Length; i++)
            {
            		newRecipe.createItem.SetDefaults(2425);
            		newRecipe.requiredItem[0].SetDefaults(STWItemSets.edibleFish[i]);
            		newRecipe.requiredItem[0].stack = 1;
            		newRecipe.requiredTile[0] = 96;
            		AddRecipe();
            }
            // Start of the three-ingredient recipes at tile 13. Each has item 126 first, then a
            // second and a third item, with no stack lines, so every amount comes from
            // SetDefaults. Most come in groups of four that share the third ingredient.
            newRecipe.createItem.SetDefaults(3816);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3855);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2344);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2313);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3817);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3856);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3818);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3857);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Items 3819, 303, 3820 and 3821 take the same three ingredients, so this group is
            // four recipes that differ only in their output.
            newRecipe.createItem.SetDefaults(3819);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(38);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(303);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(38);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3820);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(38);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3821);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(38);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3822);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3852);
            newRecipe.requiredItem[2].SetDefaults(315);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2346);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2303);
            newRecipe.requiredItem[2].SetDefaults(315);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3823);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3853);
            newRecipe.requiredItem[2].SetDefaults(315);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3824);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3854);
            newRecipe.requiredItem[2].SetDefaults(315);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Item 3825 gets two recipes that differ only in the third ingredient: ore 11 or ore
            // 700, the ores smelted into bars 22 and 704 above. This accepts either ore without a
            // recipe group.
            newRecipe.createItem.SetDefaults(3825);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(11);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3825);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(700);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Item 292 likewise has two recipes, one taking ore 56 and the other ore 880.
            newRecipe.createItem.SetDefaults(292);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(56);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(292);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(880);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3826);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(174);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Item 3827 also has two recipes, one taking item 366 and the other item 1106.
            newRecipe.createItem.SetDefaults(3827);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(366);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3827);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(1106);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Another group of four outputs (3831, 294, 3832, 3833) with identical inputs, here
            // items 314 and 316 after item 126. The next group keeps 316 but swaps 314 for 313.
            newRecipe.createItem.SetDefaults(3831);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(314);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(294);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(314);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3832);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(314);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3833);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(314);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3834);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(293);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3835);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3836);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3828);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3867);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2345);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2310);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3829);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3868);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3830);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3869);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3837);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3858);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2347);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2319);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3838);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3859);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3839);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3860);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // These four recipes take outputs registered earlier in this method as their third
            // ingredient: 2425 from the fish loop, and 28, 188 and 499 from the first chain.
            newRecipe.createItem.SetDefaults(3840);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(2425);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(289);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(28);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3841);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(188);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3842);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(313);
            newRecipe.requiredItem[2].SetDefaults(499);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Four outputs (3843, 290, 3844, 3845) that share items 315 and 276 after item 126.
            newRecipe.createItem.SetDefaults(3843);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(315);
            newRecipe.requiredItem[2].SetDefaults(276);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(290);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(315);
            newRecipe.requiredItem[2].SetDefaults(276);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3844);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(315);
            newRecipe.requiredItem[2].SetDefaults(276);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3845);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(315);
            newRecipe.requiredItem[2].SetDefaults(276);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Item 2358 is the shared third ingredient for this group of four.
            newRecipe.createItem.SetDefaults(3846);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3861);
            newRecipe.requiredItem[2].SetDefaults(2358);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2359);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2306);
            newRecipe.requiredItem[2].SetDefaults(2358);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3847);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3862);
            newRecipe.requiredItem[2].SetDefaults(2358);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3848);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3863);
            newRecipe.requiredItem[2].SetDefaults(2358);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // Two groups of four that take items 4030 to 4037 in order as the second ingredient.
            // The first group uses item 317 as the third ingredient and the second group uses 314.
            newRecipe.createItem.SetDefaults(4022);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4030);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4023);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4031);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4024);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4032);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4025);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4033);
            newRecipe.requiredItem[2].SetDefaults(317);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4026);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4034);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4027);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4035);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4028);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4036);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(4029);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(4037);
            newRecipe.requiredItem[2].SetDefaults(314);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            // The last group shares item 316 as its third ingredient and closes the tile 13
            // recipes.
            newRecipe.createItem.SetDefaults(3849);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3864);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2349);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(2318);
            newRecipe.requiredItem[2].SetDefaults(316)
            ;
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3850);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3865);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3851);
            newRecipe.requiredItem[0].SetDefaults(126);
            newRecipe.requiredItem[1].SetDefaults(3866);
            newRecipe.requiredItem[2].SetDefaults(316);
            newRecipe.requiredTile[0] = 13;
            AddRecipe();

            // Called last, so the conversion recipes take the highest indices this method adds.
            AddInstanceRecipes();
            return;
        }

        /// <summary>
        /// Adds a recipe that turns ore into a bar. The ore count comes from
        /// XP.oresPerBar(barValue) rather than being passed in, and the bar's output stack is left
        /// at whatever SetDefaults gives it.
        /// </summary>
        private static void AddSmeltingRecipe(int barType, int oreType, int barValue)
        {
            newRecipe.createItem.SetDefaults(barType);
            newRecipe.requiredItem[0].SetDefaults(oreType);
            newRecipe.requiredItem[0].stack = XP.oresPerBar(barValue);
            // Tile 17 is used only by the recipes added through this helper.
            newRecipe.requiredTile[0] = 17;
            AddRecipe();
        }

        /// <summary>
        /// Adds one recipe per entry in itemTypes, each made from barType at tile 16. A call with
        /// no item types adds nothing. The bar cost is computed per item, so items in one call can
        /// cost different numbers of bars.
        /// </summary>
        private static void AddBarRecipes(int barType, params int[] itemTypes)
        {
            for (int i = 0; i < itemTypes.Length; i++)
            {
            		newRecipe.createItem.SetDefaults(itemTypes[i]);
            		newRecipe.requiredItem[0].SetDefaults(barType);
            		// Must follow the SetDefaults call on createItem, since barsPerItem reads the
            		// output being defined. The cost depends only on that item, not on barType.
            		newRecipe.requiredItem[0].stack = XP.barsPerItem(newRecipe.createItem);
            		newRecipe.requiredTile[0] = 16;
            		AddRecipe();
            }
        }

        /// <summary>
        /// Finalizes the recipe under construction. The alchemy flag is derived here instead of in
        /// each block, so requiredTile[0] must already be set when this runs.
        /// </summary>
        private static void AddRecipe()
        {
            // Only requiredTile[0] is compared with 13; the other station slots are not looked at.
            if (newRecipe.requiredTile[0] == 13)
                newRecipe.alchemy = true;
            // Stores the instance itself, not a copy made here, in the slot at the current count,
            // which is the next free index.
            Main.recipe[Recipe.numRecipes] = newRecipe;
            // Replacing the instance straight after storing it keeps later blocks from writing
            // into the stored recipe. Without this step every block would edit the same object.
            newRecipe = new STWRecipe();
            // Incremented after the store, so once this returns numRecipes equals the number of
            // slots filled.
            Recipe.numRecipes++;
        }

        /// <summary>
        /// Decides whether the local player may craft the recipe at recipeIndex, based on the
        /// created item's type. When Main.enableCrafting is true it returns true at once, without
        /// checking level or item. Otherwise it returns addCopper. That is true only if the
        /// player's crafting level is high enough and the item's own condition holds; items with no
        /// listed condition pass on level alone.
        /// </summary>
        public static bool findSTWRecipes(int recipeIndex)
        {
            // The result for the crafting-disabled path. Once set to true it is never reset, so
            // the series of area checks below succeeds if any one area matches.
            bool addCopper = false;
            // canCraft is reused as the scratch result of each check, so its value at any point
            // means only the most recent test.
            bool canCraft = Main.enableCrafting;
            // Only the item type is read from the recipe; its ingredients and stations are not
            // consulted here.
            int itemType = Main.recipe[recipeIndex].createItem.type;
            if (!canCraft)
            {
                // A level equal to the item's craftingLvl passes. Below it, canCraft is false, the
                // whole chain is skipped, and addCopper returns false.
                canCraft = Main.player[Main.myPlayer].craftingLvl >= Main.recipe[recipeIndex].createItem.craftingLvl;
                if (canCraft)
                {
                    // Item types 53, 480, 2340, 4177, 4182, 4183 and 3199 each get their own
                    // condition in this nested chain. Any other type reaches the final else and
                    // passes.
                    canCraft = itemType == 53;
                    if (canCraft)
                    {
                        // World coordinates divided by 16 and cast to int give tile coordinates.
                        // For example, X = 42600 gives 42600 / 16 = 2662.5, which becomes 2662.
                        int itemX = (int)(Main.player[Main.myPlayer].position.X / 16f);
                        int itemY = (int)(Main.player[Main.myPlayer].position.Y / 16f);
                        Area copperObelisk = new Area(2659, 1165, 2663, 1170, "");
                        Location playerLoc = new Location(itemX, itemY);
                        // The map name must equal this literal exactly. On any other map the area
                        // checks are skipped and item 53 is refused.
                        canCraft = Main.currentMap.MAP_NAME == "\\Sivania 1.7.wld";
                        if (canCraft)
                        {
                            // Eight areas are tested in turn, and each test overwrites canCraft. A
                            // miss in a later area therefore does not undo a hit in an earlier
                            // one, because only addCopper carries the result forward.
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            // Assigning each new Area to copperObelisk only replaces the local
                            // reference. All eight areas are built afresh on every call.
                            copperObelisk = new Area(2707, 1165, 2711, 1171, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(3044, 1133, 3048, 1139, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(2781, 1097, 2785, 1103, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(2807, 1062, 2811, 1068, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(2977, 967, 2981, 973, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(2829, 1021, 2833, 1027, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;

                            copperObelisk = new Area(2859, 989, 2863, 995, "");
                            canCraft = playerLoc.isInArea(copperObelisk);
                            if (canCraft)
                                addCopper = true;
                        }
                    }
                    else
                    {
                        canCraft = itemType == 480;
                        if (canCraft)
                        {
                            // The && skips reading questDataMap when the status is below 1. Item
                            // 480 needs quest data entry 2 to be positive, while item 2340 below
                            // checks entry 0.
                            canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.MinecartMadness] >= 1 && Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][2] > 0;
                            if (canCraft)
                                addCopper = true;
                        }
                        else
                        {
                            canCraft = itemType == 2340;
                            if (canCraft)
                            {
                                // The same quest as item 480 but a different data entry, so the
                                // two items can become craftable at different points of
                                // MinecartMadness.
                                canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.MinecartMadness] >= 1 && Main.player[Main.myPlayer].questDataMap[STWQuestID.MinecartMadness][0] > 0;
                                if (canCraft)
                                    addCopper = true;
                            }
                            else
                            {
                                canCraft = itemType == 4177;
                                if (canCraft)
                                {
                                    // Needs a FrozenMirror status of 5 or more and quest data
                                    // entry 8 equal to exactly 1. For example, status 6 with entry
                                    // 8 at 2 fails.
                                    canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] >= 5 && Main.player[Main.myPlayer].questDataMap[STWQuestID.FrozenMirror][8] == 1;
                                    if (canCraft)
                                        addCopper = true;
                                }
                                else
                                {
                                    canCraft = itemType == 4182;
                                    if (canCraft)
                                    {
                                        // Items 4182, 4183 and 3199 share a stricter test: the
                                        // status must be exactly 999. A status of 998 or 1000
                                        // fails, although any status of 5 or more can satisfy
                                        // 4177.
                                        canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] == 999;
                                        if (canCraft)
                                            addCopper = true;
                                    }
                                    else
                                    {
                                        canCraft = itemType == 4183;
                                        if (canCraft)
                                        {
                                            canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] == 999;
                                            if (canCraft)
                                                addCopper = true;
                                        }
                                        else
                                        {
                                            // If the item is none of the listed types, this
                                            // check's else branch sets addCopper to true. Ordinary
                                            // recipes therefore depend only on the crafting level
                                            // when crafting is disabled.
                                            canCraft = itemType == 3199;
                                            if (canCraft)
                                            {
                                                canCraft = Main.player[Main.myPlayer].questStatusMap[STWQuestID.FrozenMirror] == 999;
                                                if (canCraft)
                                                    addCopper = true;
                                            }
                                            else
                                                addCopper = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returning addCopper rather than canCraft matters here. After the area checks,
                // canCraft holds only the last area's result, which would refuse a player standing
                // in an earlier area.
                return addCopper;
            }
            // Reached only when Main.enableCrafting was true, so this returns true.
            return canCraft;
        }

        /// <summary>
        /// Adds two-way conversions, each as a pair of recipes: a base item into a batch of a
        /// derived item, then the derived item back into the base. None of them set requiredTile,
        /// so it keeps a fresh instance's default. In every pair the round trip returns exactly the
        /// amount that went in.
        /// </summary>
        private static void AddInstanceRecipes()
        {
            // 10 of item 9 make 40 of item 93, and 4 of item 93 make 1 of item 9, so converting
            // back gives 40 / 4 = 10 of item 9.
            newRecipe.createItem.SetDefaults(93);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(9);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(9);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(93);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            // Here the rates are 10 to 20 and 2 to 1, so 20 / 2 = 10 come back. The item 1447 pair
            // below uses 5 to 20 and 4 to 1, so 20 / 4 = 5 come back.
            newRecipe.createItem.SetDefaults(94);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(9);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(9);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(94);
            newRecipe.requiredItem[0].stack = 2;
            AddRecipe();
            newRecipe.createItem.SetDefaults(1447);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(9);
            newRecipe.requiredItem[0].stack = 5;
            AddRecipe();
            newRecipe.createItem.SetDefaults(9);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(1447);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            // The same three rates repeat for base item 2503 with items 2505, 2566 and 2507, and
            // then for base item 911 with items 927, 913 and 2213.
            newRecipe.createItem.SetDefaults(2505);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(2503);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2503);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(2505);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2566);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(2503);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2503);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(2566);
            newRecipe.requiredItem[0].stack = 2;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2507);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(2503);
            newRecipe.requiredItem[0].stack = 5;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2503);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(2507);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            newRecipe.createItem.SetDefaults(927);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(911);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(911);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(927);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            newRecipe.createItem.SetDefaults(913);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(911);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(911);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(913);
            newRecipe.requiredItem[0].stack = 2;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2213);
            newRecipe.createItem.stack = 20;
            newRecipe.requiredItem[0].SetDefaults(911);
            newRecipe.requiredItem[0].stack = 5;
            AddRecipe();
            newRecipe.createItem.SetDefaults(911);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(2213);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            // Base item 3 converts at 10 to 40, and back at 4 to 1, for items 26, 2433 and 130.
            newRecipe.createItem.SetDefaults(26);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(3);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(26);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            newRecipe.createItem.SetDefaults(2433);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(3);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(2433);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            newRecipe.createItem.SetDefaults(130);
            newRecipe.createItem.stack = 40;
            newRecipe.requiredItem[0].SetDefaults(3);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3);
            newRecipe.createItem.stack = 1;
            newRecipe.requiredItem[0].SetDefaults(130);
            newRecipe.requiredItem[0].stack = 4;
            AddRecipe();
            // The last two pairs, for items 2119 and 129, convert at 10 to 10 in both directions.
            newRecipe.createItem.SetDefaults(2119);
            newRecipe.createItem.stack = 10;
            newRecipe.requiredItem[0].SetDefaults(3);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3);
            newRecipe.createItem.stack = 10;
            newRecipe.requiredItem[0].SetDefaults(2119);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(129);
            newRecipe.createItem.stack = 10;
            newRecipe.requiredItem[0].SetDefaults(3);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
            newRecipe.createItem.SetDefaults(3);
            newRecipe.createItem.stack = 10;
            newRecipe.requiredItem[0].SetDefaults(129);
            newRecipe.requiredItem[0].stack = 10;
            AddRecipe();
        }
    }
}
